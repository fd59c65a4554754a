/*
 * Handles a tag that shows, changes or hides the single stage with a transition. Without a given
 * transition it defaults to a crossfade with time 1500 that the script waits on. start follows the
 * image event's path, but for a full change it moves the back layer's fade content to main and
 * calls cutRect on the fore layer before using ChangeStageTrans. getResouseList asks the stage
 * which files the tag will need.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
	/// <summary>
	/// Ex stage event.
	/// ステージ（背景情報）の表示を解釈するイベント。
	/// </summary>
	public class EXStageEvent : EXTransEvent
	{
		public static string addTagName = "stage";
		
		public EXStageEvent():base()
		{
		}
		
		public override void getTransInfo(TAGData elm){
			base.getTransInfo(elm);
			if (transInfo == null){
				transInfo = new TransitionInfo();
				transInfo.method = "crossfade";
				transInfo.time = 1500;
				transInfo.sync = true;
				transInfo.nosync = false;
			}
		}
		
		public override void start ()
		{
			EXStage stage = layers.stage;
			if (stage == null){return;}
			target = stage;
			
			//新しいイベントが発生したので古いイベントを削除
			if (!param.ContainsKey("noremove")){eventManager.removeEvent("EXStageEvent","type");}
			
			//タイプランピックｓて追加
			type.Add("EXStageEvent");
			type.Add("EXTrans");
			
			stage.UpdateParam(param);
			
			if (param.ContainsKey("hide")){show = false;}
			
			//トランジッションの開始ならバックレイヤをいじる
			if (layers.begintrans){
				if (stage.back != null){
					if (show){
						stage.setTexture(false,true);
						stage.back.visible = true;
					}else{
						stage.deleteBackLayer();
					}
				}
				endFlag = true;
				return;
			}
			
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
						// For a change that is not only a transition, the back layer's fade side
						// becomes its main side before ChangeStageTrans runs.
						target.back.image.fadeToMain();
						(target.fore as EXStageLayer).cutRect();
						hander = new ChangeStageTrans(target,transInfo);
					}
				}else{
					hander = new HideTrans(target,transInfo);
				}
			}
			
			// Waiting is on unless nosync is given, the reverse of the image event; a click skips
			// only when canskip parses to true.
			if (!param.ContainsKey("nosync")){
				eventManager.addWaitEvent(this);
				if (param.ContainsKey("canskip")){
					bool canskip = false;
					param.setBoolValue("canskip",out canskip);
					if (canskip)
						skipTrigger = "SYS-CLICK";
				}
			}
			layers.indexChange();
		}
		
		public override void getResouseList(List<string> rl, TAGData elm)
		{
			// UpdateAheadInfo is fed the tag before getAheadFileName lists its files; getTransInfo
			// below also replaces this event's transInfo field.
			EXStage stage = (main.layers as EXLayerManager).stage;
			if (stage != null){
				stage.UpdateAheadInfo(elm);
				foreach (string file in stage.getAheadFileName()){
					rl.Add(file);
				}
			} 
			
			getTransInfo(elm);
			EXTransParser.UpdateTransitionInfo(transInfo,elm);
			if (transInfo != null){
				rl.Add(transInfo.rule);
			}
		}
		
		override public void store(List<string> rl,StoreData dic)
		{
			standardStore(rl,dic);
			dic["param"] = LitJson.JsonMapper.ToJson(param);
			if (active){
				// Only the handler type is saved; restore takes the target from layers.stage.
				dic["handler"] = hander.GetType().FullName;
			}else{
				if (transInfo != null){rl.Add(transInfo.rule);}
			}
		}
		
		override public void restore(StoreData dic)
		{
			standardRestore(dic);
			layers = main.layers as EXLayerManager;
			eventManager = main.eventManager;
			param = ANUtility.getJsonTAGData(dic.getString("param"));
			getTransInfo(param);
			EXTransParser.UpdateTransitionInfo(transInfo,param);
			if (active){
				target = layers.stage;
				System.Type t = System.Type.GetType(dic.getString("handler"));
				hander = System.Activator.CreateInstance(t,new object[]{target,transInfo}) as TransHandler;
			}
		}
	}
}
