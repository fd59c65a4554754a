/*
 * Base for events that run a show, change or hide transition on an EXObject. initialize keeps the
 * tag and builds its transition info, and unless sync or nostop is given or a trigger is already
 * set, SYS-NEXTTEXT can skip it. update feeds the elapsed time to the handler until it reports
 * done, and end applies the final state unless a layered transition is being prepared.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
	public class EXTransEvent : ANEvent
	{
		public EXObject target;
		public EXLayerManager layers;
		public ANEventManager eventManager;
		public TransitionInfo transInfo;
		public TransHandler hander;
		public TAGData param;
		public bool show = true;
		
		
		override public void initialize(TAGData elm)
		{
			setDefaultParam(elm);
			eventManager = main.eventManager;
			layers = main.layers as EXLayerManager;
			param = elm;
			getTransInfo(elm);
			EXTransParser.UpdateTransitionInfo(transInfo,param);
			if (!elm.ContainsKey("sync") && !elm.ContainsKey("nostop") && string.IsNullOrEmpty(skipTrigger)){skipTrigger = "SYS-NEXTTEXT";}
		}
		
		public virtual void getTransInfo(TAGData elm){
			transInfo = EXTransParser.GetTransitionInfo(elm);
		}
		
		/// <summary>
		/// Makes the same handler choice as the subclasses' start, without their sizing or stage
		/// steps.
		/// </summary>
		public void setTrans(EXObject target,TransitionInfo transInfo,bool show){
			if (target.STATE == EXObject.EVENTMODE.HIDE && show){
				target.craetLayer(false);
				target.setTexture(true,true);
				hander = new ShowTrans(target,transInfo);
			}else if (target.STATE == EXObject.EVENTMODE.SHOW){
				if (show){
					target.craetLayer(true);
					target.setTexture(false,false);
					if (target.onlyTrans()){
						hander = new OnlayChangeTrans(target,transInfo);
					}else{
						hander = new ChangeTrans(target,transInfo);
					}
				}else{
					hander = new HideTrans(target,transInfo);
				}
			}
		}
		
		public override void update (float tick)
		{
			timer += tick;
			// A missing handler ends the event at once; otherwise the handler gets the total
			// elapsed time, not the tick.
			endFlag = hander == null || hander.doTrans(target,timer);
		}
		
		public override bool endCheck(float tick)
		{
			// Returns false in every case; completion is reported through endFlag in update.
			return false;
		}
		
		public override void end ()
		{
			if (layers.begintrans || hander == null){return;}
			hander.setResult(target);
		}
		
		/// <summary>
		/// Lists the temporary image files that the character named by the tag reports for it.
		/// </summary>
		override public void store (List<string> rl, StoreData dic)
		{
			standardStore(rl,dic);
			dic["param"] = LitJson.JsonMapper.ToJson(param);
				foreach (string file in layers.GetChara(param).getImageTmpFileName(param)){
					rl.Add(file);
				}
		}
		
		override public void restore(StoreData dic)
		{
			standardRestore(dic);
			layers = main.layers as EXLayerManager;
			eventManager = main.eventManager;
			param = ANUtility.getJsonTAGData(dic.getString("param"));
		}
	}
}
