/*
 * Runs an animation from tag data on one EXObject's layer as an event. start picks the object's
 * back or fore layer from its transition state and builds an ActionSequense for that layer. It
 * also tags the event so other events can find it by object name. update feeds the accumulated
 * time to the sequence each tick and follows the object when a transition settles or swaps layers.
 * end writes the result back to the layer, and store/restore save enough to rebuild the same
 * sequence from the tag data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace ANovel.EX
{
	public class EXAction:ANEvent
	{
		private TAGData param;//タグのデータ
		private EXLayerManager layers;
		private ActionSequense action;
		public EXLayer layer;
		private EXObject target;
		public EXObject.EVENTMODE STATE;
		private ANEventManager eventManager;
		public static string addTagName = "action";
		public override void initialize (TAGData elm)
		{
			base.initialize (elm);
			layers = main.layers as EXLayerManager;
			param = elm;
			eventManager = main.eventManager;
			// The trigger is only set when none was set already; either sync or nostop leaves it
			// unset.
			if(!elm.ContainsKey("sync") && !elm.ContainsKey("nostop") && string.IsNullOrEmpty(skipTrigger))
			{//アクション終了まで次ページへ進むのを待つ
				skipTrigger = "SYS-NEXTTEXT";
			}
		}
		public override void start ()
		{
			target = layers.GetObject(param);
			if(target == null)
			{
				endFlag = true;
				return;
			}
			STATE = target.STATE;
			// During CHANGE or ALLTRANS the action runs on the back layer, which update later
			// moves to the fore. Other listed states use the fore layer. An unlisted state such as
			// HIDE leaves layer null, so the event ends at once.
			switch(STATE)
			{
			case EXObject.EVENTMODE.CHANGE:
			case EXObject.EVENTMODE.ALLTRANS:
				layer = target.back;
				break;
			case EXObject.EVENTMODE.ONLAYCHANGE:
				// Unless noremove is given, earlier events carrying this object's Action- type are
				// removed before this event adds the same type below.
				if(!param.ContainsKey("noremove"))
				{
					eventManager.removeEvent("Action-" + target.objName,"type");
				}
				layer = target.fore;
				break;
			case EXObject.EVENTMODE.HIDETRANS:
			case EXObject.EVENTMODE.SHOW:
			case EXObject.EVENTMODE.SHOWTRANS:
				layer = target.fore;
				break;
			}
			if(layer == null)
			{
				endFlag = true;
				return;
			}
			type.Add ("EXAction");
			type.Add ("Action-" + target.objName);
			action = EXLayerActionParser.creatAction(layer,param);
			if(action == null)
			{
				layer = null;
				endFlag = true;
				return;
			}
               if (param.ContainsKey("sync"))
                    eventManager.addWaitEvent (this);
		}

          public override void update (float tick)
          {
               timer += tick;
               // STATE holds the state seen on the previous tick, so this branch runs once for
               // each change of the object's state.
               if (STATE != target.STATE)
               {
                    switch (STATE)
                    {
                    case EXObject.EVENTMODE.ALLTRANS:
                         STATE = target.STATE;
                         if (STATE == EXObject.EVENTMODE.HIDE)
                         {
                              layer = null;
                              endFlag = true;//状態が元通りになったのでアクション終了
                              return;
                         }
                         if (STATE == EXObject.EVENTMODE.SHOW)
                         {
                              if (layer == target.fore)
                              {
                                   endFlag = true;//状態が元通りになったのでアクション終了
                                   layer = null;
                                   return;
                              }
                              layer = target.fore;
                         }
                         break;
                    // If the fore still equals the back layer taken in start, the layers were not
                    // swapped.
                    case EXObject.EVENTMODE.CHANGE:
                         if (target.fore != layer)
                         {//レイヤーが入れ替えられたので、アクションをそのまま新しいレイヤーに使う
                              layer = target.fore;
                              STATE = target.STATE;
                         }
                         else
                         {
                              layer = null;
                              endFlag = true;//状態が元通りになったのでアクション終了
                              return;
                         }
                         break;
                    case EXObject.EVENTMODE.SHOW:
                    case EXObject.EVENTMODE.SHOWTRANS:
                         STATE = target.STATE;
                         break;
                    case EXObject.EVENTMODE.HIDE:
                    case EXObject.EVENTMODE.HIDETRANS:
                         layer = null;
                         endFlag = true;//非表示になったので、アクション終了
                         return;
                    }
               }
               // endFlag is replaced by doAction's return on every tick, so the sequence itself
               // decides when it finishes.
               endFlag = action.doAction(layer, timer, false);
          }

		public override void end ()
		{
			// layer is null after a failed start or an end caused by a state change, so those
			// cases skip stopping the action and handing its result to the layer manager.
			if(layer != null)
			{
				action.stopAction(layer);
				layers.setActionResult(layer);
			}
		}
		/// <summary>
		/// Completion is reported only through endFlag, which start and update set.
		/// </summary>
		public override bool endCheck (float tick)
		{
			return false;
		}

		/// <summary>
		/// param is saved even for an inactive event. The action's progress, STATE and whether it
		/// ran on the fore layer are saved only while active.
		/// </summary>
		public override void store (List<string> rl, StoreData dic)
		{
			standardStore(rl,dic);
			dic["param"] = JsonMapper.ToJson(param);
			if(active)
			{
				dic["action"] = action.store();
				dic["STATE"] = STATE.ToString();
				dic["fore"] = target.fore == layer;
			}
		}

		public override void restore (StoreData dic)
		{
			standardRestore(dic);
			layers = main.layers as EXLayerManager;
			eventManager = main.eventManager;
			param = ANUtility.getJsonTAGData(dic.getString("param"));
			// The sequence is rebuilt by reparsing param against the same fore or back layer, and
			// its saved progress is then laid over it, so param must resolve to the same object
			// again.
			if(active)
			{
				target = layers.GetObject(param);
				STATE = (EXObject.EVENTMODE)Enum.Parse(typeof(EXObject.EVENTMODE),dic.getString("STATE"));
				if(dic.getBool("fore"))
				{
					layer = target.fore;
				}
				else
				{
					layer = target.back;
				}
				action = EXLayerActionParser.creatAction(layer,param);
				action.restore(ANUtility.getJsonList(dic.getString("action")));
			}
		}
	}
}
