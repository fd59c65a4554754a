/*
 * Shows an effect image on fore/back layer 8 through a fade that can use a rule texture, and the
 * duration is fixed at 1. The x comes from pos l/r, or from left plus half the image width, and is
 * turned into an offset from the screen centre; top is converted the same way. start either
 * crossfades fore directly or fades the back layer, depending on whether fore is already showing
 * something. end commits the result to fore and syncs all back layers to fore with their textures
 * cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DispEffect : ANovel.ANEvent
{

	ANovel.GraphicLayer fore;
	ANovel.GraphicLayer back;
	Texture2D tex;
	Texture2D rule;
	
	float pos;
	float top;
	
	bool useBack;
	
	//ユーザー定義などからイベントを参照できるように設定
	public static string addTagName = "disp_effect";


	public override void initialize (ANovel.TAGData elm)
	{
		name = elm["tag"];
		
		completeTrigger = "disp_effect";
		skipTrigger = "SYS-CLICK";

		LayerManager layers = main.layers as LayerManager;
		// Layer 8 is the fixed effect layer; HideEffect removes the image from it.
		fore = layers.fore[8];
		back = layers.back[8];
		
		// The image is loaded as back's fade texture; start decides which layer actually shows it.
		back.loadFadeTexture(elm["storage"]);
		back.fadeTexSizeToLayerSize();
		
		if(elm.ContainsKey("rule")){
			back.loadRuleTexture(elm["rule"]);
		}
		
		pos = 0;
		if(elm.ContainsKey("pos")){
			if(elm["pos"] == "l"){
				pos = MayohituInit.left_center;
			}else if(elm["pos"] == "r"){
				pos = MayohituInit.right_center;
			}
		}else if(elm.ContainsKey("left")){
			// left is the image's left edge, so half the width gives its centre.
			pos = System.Int32.Parse(elm["left"]) + back.width/2f;
		}
		// Changes the x to be relative to the screen centre. Example: a scWidth of 1280, a width
		// of 400 and left=100 give 100+200-640 = -340. A pos other than l or r leaves 0 and ends
		// at -640.
		pos -= (int)(ANovel.ANSystemConfig.scWidth/2f);
		
		elm.setFloatValue("top",out top,130);
		// Example: a default top of 130 with a scHeight of 720 and a height of 200 gives
		// 130-(360-100) = -130.
		top -= (int)(ANovel.ANSystemConfig.scHeight/2f) - (int)(back.height/2f);
		
		//フェード系のSTAYは途中キャンセルできなくする
		limitTime = 1;

		main.eventManager.addWaitEvent(this);
	}

	public override void getResouseList (List<string> rl, ANovel.TAGData elm)
	{
		base.getResouseList (rl, elm);
		// Adds the rule texture to whatever the base collects, so it can be preloaded as well.
		if(elm.ContainsKey("rule"))rl.Add(elm["rule"]);
	}

	public override void start ()
	{
		
		
		//本体と下が別の場合表表示されていたら
		if(fore.visible){
			// fore takes back's rule texture so its fade follows the same pattern.
			fore.image.ruleTex = back.image.ruleTex;
			//上のレイヤーと下のレイヤーが同じだったら下のレイヤーをフェードテクスチャ設定
			if(fore.checkOnlyTrans(back)){
				fore.image.fadeTex = back.image.fadeTex;
				fore.visible = true;
				back.image.fadeClear();
				
				fore.left = pos;
				fore.top = top;
			}else{
				fore.image.fadeClear();
				back.trans = true;
				back.visible = true;
				useBack = true;

				back.left = pos;
				back.top = top;
			}
		}else{

			//レイヤー情報をコピー
			fore.copyLayer(back);
			
			fore.visible = true;
			fore.image.mainClear();
			
			fore.fadeTexSizeToLayerSize();
			
			
			fore.left = pos;
			fore.top = top;
		}
	}
	
	public override void update (float tick)
	{

		timer += tick;
		
		// With limitTime at 1, tick values act as fractions of the whole fade.
		float p = timer/limitTime;
		
		if(useBack){
			back.image.trans = p;
		}
		fore.image.trans = p;

	}

	

	public override void end ()
	{

		if(useBack){
			//フェード終了
			back.trans = false;
			
			//レイヤー情報をコピー
			fore.copyLayer(back);
			
			//上と下の違うフェード背景の横レイヤーを掃除
			back.image.trans = 0;
			// The back layer's rule is cleared once its image has been copied into fore.
			back.image.ruleClear();

		}
		
		//フェードテクスチャをメインテクスチャに変更してフェード終了
		fore.trans = false;
		fore.image.fadeToMain(true);
		fore.image.trans = 0;
		
		// The rule is cleared after the fade is committed, so a later plain fade is not shaped by
		// it.
		fore.image.ruleClear();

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
