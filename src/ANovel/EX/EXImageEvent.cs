/*
 * Handles a tag that shows, changes or hides a named image with a transition. Without a given
 * transition it falls back to a crossfade with time 1000 that the script does not wait on. start
 * finds the image, removes earlier events on the same image, applies the tag, and then either only
 * prepares the back layer while a layered transition is being set up, or picks a show, change or
 * hide handler that update drives. store and restore keep the tag, the image name and the handler
 * type so a running transition can be rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
	/// <summary>
	/// Ex image event.
	/// image表示を扱うイベント。
	/// </summary>
	public class EXImageEvent : EXTransEvent
	{
		public static string addTagName = "layer";
		
		public EXImageEvent():base()
		{
		}
		
		public override void getTransInfo(TAGData elm){
			base.getTransInfo(elm);
			if (transInfo == null){
				transInfo = new TransitionInfo();
				transInfo.method = "crossfade";
				transInfo.time = 1000;
				transInfo.sync = false;
				transInfo.nosync = true;
			}
		}
		
		public override void start ()
		{
			EXImage image = layers.GetImage(param);
			if (image == null){return;}
			target = image;
			
			//新しいイベントが発生したので古いイベントを削除
			if (!param.ContainsKey("noremove")){eventManager.removeEvent("EXImageEvent:" + image.objName,"type");}
			
			//タイプランピックｓて追加
			type.Add("EXImageEvent:" + image.objName);
			type.Add("EXTrans");
			
			image.UpdateParam(param);
			
			if (param.ContainsKey("hide")){show = false;}
			
			//トランジッションの開始ならバックレイヤをいじる
			if (layers.begintrans){
				if (image.back != null){
					if (show){
						image.setTexture(false,true);
						// Width and height from the tag win; otherwise the image takes the size
						// the back layer's main param reports.
						if (!param.ContainsKey("width")){image.width = (int)image.back.image.mainParam.width;}
						if (!param.ContainsKey("height")){image.height = (int)image.back.image.mainParam.height;}
						(image.back as EXImageLayer).setChangeParam(image);
						image.back.visible = true;
					}else{
						image.deleteBackLayer();
					}
				}
				endFlag = true;
				return;
			}
			
			// A hidden image gets a new fore layer and ShowTrans; a shown image gets a back layer
			// and OnlayChangeTrans or ChangeTrans by onlyTrans, or HideTrans when hide was given.
			// A hidden image with hide gets no handler, so update ends the event on its first
			// tick.
			if (target.STATE == EXObject.EVENTMODE.HIDE && show){
				EXImageLayer lay = target.craetLayer(false) as EXImageLayer;
				target.setTexture(true,true);
				if (!param.ContainsKey("width")){image.width = (int)lay.image.mainParam.width;}
				if (!param.ContainsKey("height")){image.height = (int)lay.image.mainParam.height;}
				lay.setChangeParam(image);
				hander = new ShowTrans(target,transInfo);
			}else if (target.STATE == EXObject.EVENTMODE.SHOW){
				if (show){
					EXImageLayer back = target.craetLayer(true) as EXImageLayer;
					target.setTexture(false,false);
					if (!param.ContainsKey("width")){image.width = (int)back.image.fadeParam.width;}
					if (!param.ContainsKey("height")){image.height = (int)back.image.fadeParam.height;}
					back.setChangeParam(image);
					if (target.onlyTrans()){
						hander = new OnlayChangeTrans(target,transInfo);
					}else{
						hander = new ChangeTrans(target,transInfo);
					}
				}else{
					hander = new HideTrans(target,transInfo);
				}
			}
			// Only an explicit sync makes the script wait on this event, and then a click can skip
			// it.
			if (param.ContainsKey("sync")){
				eventManager.addWaitEvent(this);
				skipTrigger = "SYS-CLICK";
			}
			layers.indexChange();
		}
		public override void getResouseList(List<string> rl, TAGData elm)
		{
			if (elm.ContainsKey("file")){rl.Add(elm["file"]);}
			if (elm.ContainsKey("rule")){rl.Add(elm["rule"]);}
			
			TransitionInfo transInfo = EXLayerManager.GetTrans(elm);
			if (transInfo != null){
				rl.Add(transInfo.rule);
			}
		}
		
		override public void store(List<string> rl,StoreData dic)
		{
			standardStore(rl,dic);
			dic["param"] = LitJson.JsonMapper.ToJson(param);
			if (active){
				dic["image"] = target.objName;
				// The handler's full type name is saved so restore can recreate it by reflection,
				// passing target and transition info to its constructor.
				dic["handler"] = hander.GetType().FullName;
			}else{
				// When not active, the tag's files and rule are listed as resources instead.
				if (param.ContainsKey("file")){rl.Add(param["file"]);}
				if (param.ContainsKey("rule")){rl.Add(param["rule"]);}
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
				target = layers.image[dic.getString("image")];
				System.Type t = System.Type.GetType(dic.getString("handler"));
				hander = System.Activator.CreateInstance(t,new object[]{target,transInfo}) as TransHandler;
			}
		}
	}
}
