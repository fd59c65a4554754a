/*
 * Fades the effect on fore layer 8 out to empty and hides the layer. start clears the fade
 * texture, update raises trans toward it, and end makes the empty fade the main image, hides the
 * layer and syncs every back layer to fore with textures cleared.
 */
using UnityEngine;
using System.Collections.Generic;



public class HideEffect : ANovel.ANEvent
{
	
	//ユーザー定義などからイベントを参照できるように設定
	public static string addTagName = "hide_effect";

	ANovel.GraphicLayer layer;
	
	public override void initialize (ANovel.TAGData elm)
	{
		name = elm["tag"];
			
		LayerManager layers = main.layers as LayerManager;
		layer = layers.fore[8];
		
		//フェード系のSTAYは途中キャンセルできなくする
		main.eventManager.addWaitEvent(this);
	}
	

	public override void start ()
	{

		// The cleared fade texture is the target, so the effect fades out to nothing.
		layer.image.fadeClear();

	}

	public override void update (float tick)
	{

		timer += tick;
		// Progress is timer/limitTime, applied directly as the transition amount.
		layer.image.trans = timer/limitTime;
	}
	
	public override void end ()
	{


		// After fadeToMain the main image is empty, so the hidden layer holds no leftover effect.
		layer.image.fadeToMain(true);
		layer.image.trans = 0;
		layer.visible = false;
		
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
		return tick+timer > limitTime;
	}
}
