/*
 * Fades in up to three character images, each on the fore/back layer pair picked from its storage
 * name. The default positions are center, right and left, and pos1..pos3 override them. storage2
 * is read only when storage1 is present, and storage3 only when storage2 is. One FadeInImage_Sub
 * per image sets up the fade in its constructor; update drives them all with the same progress,
 * but only once the "text" event found at init has finished. end commits each fade texture as the
 * main image and then makes every back layer copy its fore layer's parameters with all its
 * textures cleared.
 */
using UnityEngine;
using System.Collections.Generic;


public class FadeInImage : ANovel.ANEvent
{


	//ユーザー定義などからイベントを参照できるように設定
	public static string addTagName = "fadein_image";
	
	/// <summary>
	/// While this event is still drawing, the fade clock does not advance.
	/// </summary>
	public ANovel.DrawText textEvent;

	List<FadeInImage_Sub> list = new List<FadeInImage_Sub>();

	public FadeInImage()
	{
	}


	public override void initialize (ANovel.TAGData elm)
	{
		name = elm["tag"];
		// Defaults to 300 when no time is given.
		elm.setFloatValue("time",out limitTime,300);

		List<ANovel.GraphicLayer> fg = ((LayerManager)main.layers).fore;
		List<ANovel.GraphicLayer> bg = ((LayerManager)main.layers).back;
		
		// Without storage1 the event ends at once and is never registered as a wait event.
		if(!elm.ContainsKey("storage1")){
			endFlag = true;//パラメータ不足
			return;
		}
		
		string storage = elm["storage1"];
		int layer = MayohituInit.strageLayerConvert(storage);
		string pos = "center";
		elm.setString("pos1",ref pos);
		list.Add(new FadeInImage_Sub(fg[layer],bg[layer],storage,pos));
		if(elm.ContainsKey("storage2")){
			
			storage = elm["storage2"];
			layer = MayohituInit.strageLayerConvert(storage);
			pos = "right";
			elm.setString("pos2",ref pos);
			list.Add(new FadeInImage_Sub(fg[layer],bg[layer],storage,pos));
			
			if(elm.ContainsKey("storage3")){
				
				storage = elm["storage3"];
				layer = MayohituInit.strageLayerConvert(storage);
				pos = "left";
				elm.setString("pos3",ref pos);
				list.Add(new FadeInImage_Sub(fg[layer],bg[layer],storage,pos));
				
			}
			
		}
		main.eventManager.addWaitEvent(this);

		textEvent = main.eventManager.containEvent("text","name") as ANovel.DrawText;
	}
	
	public override void update (float tick)
	{
		// Progress is timer/limitTime; for example, a timer of 150 with a limit of 300 gives 0.5
		// to every image.
		if(textEvent == null || textEvent.endFlag){
			timer += tick;
			foreach(FadeInImage_Sub sub in list){
				sub.update(timer/limitTime);
			}
		}
	}
	public override void trigger (string trigger)
	{
		//クリックされたらanovel終了
		if(trigger == "SYS-CLICK" && textEvent != null){
			if(!textEvent.endFlag){
				textEvent.endFlag = true;
				textEvent = null;
			}
		}
	}
	
	public override void end ()
	{
		foreach(FadeInImage_Sub sub in list){
			sub.end();
		}
		
		LayerManager layers = main.layers as LayerManager;
		List<ANovel.GraphicLayer> fg = layers.fore;
		List<ANovel.GraphicLayer> bg = layers.back;
		for (int i = 0; i < fg.Count; i++) {
			bg[i].copyParam(fg[i]);
			bg[i].image.mainClear();
			bg[i].image.fadeClear();
			bg[i].image.ruleClear();
		}
	}
	
	public override bool endCheck (float tick)
	{
		// Looks one tick ahead: a timer of 290, a tick of 16 and a limit of 300 end the event.
		return timer+tick > limitTime;
	}

	public override void getResouseList (List<string> rl, ANovel.TAGData elm)
	{
		// Uses the same nesting as initialize, so the preload list matches the images that will
		// actually be loaded.
		if(elm.ContainsKey("storage1"))rl.Add(elm["storage1"]);
		if(elm.ContainsKey("storage2")){
			rl.Add(elm["storage2"]);
			if(elm.ContainsKey("storage3")){
				rl.Add(elm["storage3"]);
			}
		}
	}

	private class FadeInImage_Sub{
		ANovel.GraphicLayer fore;
		ANovel.GraphicLayer back;
		
		/// <summary>
		/// True when the new image fades on the back layer, which happens when fore is visible and
		/// the two layers differ in more than their transition state.
		/// </summary>
		bool useBack;

		public FadeInImage_Sub(ANovel.GraphicLayer fore ,ANovel.GraphicLayer back,string storage,string pos)
		{
			this.fore = fore;
			this.back = back;
			
			fore.image.mat.shader = MayohituInit.chara;
			back.image.mat.shader = MayohituInit.chara;
			
			//nは0,x,rは場所
			int hLeft = MayohituInit.getPos(pos);

			//上のレイヤーが表示されていたら
			if(fore.visible){
				// When fore already shows an image, the new one is first loaded as back's fade
				// texture and placed at the chosen x.
				back.loadFadeTexture(storage);
				back.fadeTexSizeToLayerSize();
				back.left = hLeft;
				back.top = 0;
				//上のレイヤーと下のレイヤーが同じだったら下のレイヤーをフェードテクスチャ設定
				if(fore.checkOnlyTrans(back)){
					// Layers that match apart from the transition let fore crossfade straight into
					// back's fade texture; otherwise the back layer runs its own fade.
					fore.image.fadeTex = back.image.fadeTex;
					fore.visible = true;
					back.image.fadeClear();
				}else{
					fore.image.fadeClear();
					back.trans = true;
					back.visible = true;
					useBack = true;
				}
			}else{
				// A hidden fore layer is shown with its main image cleared, so the new image fades
				// in from empty.
				fore.visible = true;
				fore.image.mainClear();
				fore.loadFadeTexture(storage);
				fore.fadeTexSizeToLayerSize();
				fore.left = hLeft;
				fore.top = 0;
			}
		}
		
		public void update(float p)
		{
			fore.image.trans = p;
			if(useBack){
				back.image.trans = p;
			}
			
		}
		
		public void end()
		{
			// The back-layer path copies back into fore once the fade is done, so fore carries the
			// final image.
			if(useBack){
				//フェード終了
				back.trans = false;
				
				//レイヤー情報をコピー
				fore.copyLayer(back);
				
				//轍リンスの掃除、
				back.image.trans = 0;
			}
			
			//フェードテクスチャをメインテクスチャに変更してフェード終了
			fore.visible = true;
			// Makes the fade texture the main image; trans is reset so the next fade starts from
			// 0.
			fore.image.fadeToMain(true);
			fore.image.trans = 0;
		}
	}
}
