/*
 * Slides one character image onto the fore layer picked from its storage name while its opacity
 * rises. It starts from off-screen left or right, or from 600 below its final x. Motion and fading
 * begin only after the timer passes 0.3, and the event then runs for limitTime more. end snaps the
 * image to full opacity at its final position and makes every back layer copy its fore layer with
 * all textures cleared.
 */
using UnityEngine;
using System.Collections.Generic;



public class SlideInImage : ANovel.ANEvent
{

	ANovel.GraphicLayer layer;
	int spos;
	int apos;
	int top;

	//ユーザー定義などからイベントを参照できるように設定
	public static string addTagName = "slidein_image";

	public SlideInImage()
	{
	}
	
	
	public override void initialize (ANovel.TAGData elm)
	{
		name = elm["tag"];
		skipTrigger = "SYS-CLICK";
		completeTrigger = elm["tag"];
		
		string storage = elm["storage"];
		
		
		layer = ((LayerManager)main.layers).fore[MayohituInit.strageLayerConvert(storage)];
		// The layer is hidden through opacity 0 before it is made visible, so the image does not
		// flash at full strength.
		layer.image.opacity = 0;
		layer.loadTexture(storage);
		layer.mainTexSizeToLayerSize();
		layer.visible = true;
		layer.image.mat.shader = MayohituInit.chara;

		top = 0;
		string postmp = "left";
		if(elm.ContainsKey("afterpos"))postmp = elm["afterpos"];
		// afterpos defaults to left; any other value leaves apos at 0.
		switch (postmp) {
		case"left":
			apos = MayohituInit.getPos("l");
			break;
		case "right":
			apos = MayohituInit.getPos("r");
			break;
		case "center":
			apos = MayohituInit.getPos("c");
			break;
		}

		postmp = "left";
		if(elm.ContainsKey("startpos"))postmp = elm["startpos"];
		// The left and right starts are 692 off-centre on that side; under keeps the final x and
		// starts 600 lower through top.
		switch (postmp) {
		case"left":
			spos = -692;
			break;
		case "right":
			spos = 692;
			break;
		case "under":
			top = 600;
			spos = apos;
			break;
		}

		elm.setFloatValue("time",out limitTime,500);
			
		main.eventManager.addWaitEvent(this);
	}
	
	public override void update (float tick)
	{
		timer += tick;

		if(timer > 0.3f){
			// Example: with a limit of 500 and a timer of 250.3, p is 0.5, so left is halfway, top
			// is halved and opacity is 128.
			float p = (timer - 0.3f)/limitTime;
			layer.image.opacity = 256*p;

			layer.left = spos + (apos-spos) *p;
			layer.top = top*(1-p);
		}
	}
	
	public override void end ()
	{
		layer.image.opacity = 256;

		layer.left = apos;
		layer.top = 0;
		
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
		// The total run is limitTime plus the 0.3 delay.
		return tick+timer > limitTime + 0.3f;
	}
}
