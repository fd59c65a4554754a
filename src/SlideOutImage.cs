/*
 * Slides a fore character layer off-screen while fading its opacity, working as the reverse of the
 * slide-in. The layer moves from its current left to 692 off either side, or drops 600 downward
 * and keeps its x. Motion starts after a 0.3 delay. end snaps the layer to its target, hides it,
 * clears its image and restores full opacity and the normal shader, then syncs the back layers to
 * fore.
 */
using UnityEngine;
using System.Collections.Generic;



public class SlideOutImage : ANovel.ANEvent
{

	
	ANovel.GraphicLayer layer;
	int spos;
	int apos;
	int top;

	//ユーザー定義などからイベントを参照できるように設定
	public static string addTagName = "slideout_image";
	
	public SlideOutImage()
	{
	}
	
	
	public override void initialize (ANovel.TAGData elm)
	{
		name = elm["tag"];
		skipTrigger = "SYS-CLICK";
		completeTrigger = elm["tag"];
		
		
		layer = ((LayerManager)main.layers).fore[MayohituInit.strageLayerConvert(elm["name"])];
		// The fade always starts from full opacity, whatever the layer showed before.
		layer.image.opacity = 255;

		string pos = "left";
		if(elm.ContainsKey("pos")){
			pos = elm["pos"];
		}
		
		// pos defaults to left; any other value leaves apos at 0, and top stays 0 except for
		// under.
		switch (pos) {
		case "left":
			apos = -692;
			break;
		case "right":
			apos = 692;
			break;
		case "under":
			top = 600;
			apos = (int)layer.left;
			break;
		}

		spos = (int)layer.left;
		
		elm.setFloatValue("time",out limitTime,500);
			
		main.eventManager.addWaitEvent(this);
	}
	
	public override void update (float tick)
	{
		timer += tick;
		if(timer > 0.3f){
			float p = (timer - 0.3f)/limitTime;

			// Opacity goes from 256 down to 0 as p goes from 0 to 1, after the 0.3 delay.
			layer.image.opacity = 256*(1-p);
			layer.left = spos + (apos-spos) *p;
			layer.top = top*p;
		}

	}
	
	public override void end ()
	{
		layer.left = apos;
		layer.top = top;

		layer.visible = false;
		layer.image.mainClear();
		// Opacity is put back after the hide, so the layer shows normally the next time it is
		// used.
		layer.image.opacity = 255;
		layer.image.mat.shader = MayohituInit.normal;
		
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
		return tick+timer > limitTime + 0.3f;
	}
}
