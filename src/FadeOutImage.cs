/*
 * Fades out the fore layers named by name1, and by name2 and name3 when present; the later two are
 * checked separately. start clears each fade texture, so raising trans blends the main image
 * toward empty. end makes that empty fade the main image, hides the layers and puts back the
 * normal shader. It then makes every back layer copy its fore layer with all textures cleared.
 */
using UnityEngine;
using System.Collections.Generic;



public class FadeOutImage : ANovel.ANEvent
{

	ANovel.GraphicLayer layer1;
	ANovel.GraphicLayer layer2;
	ANovel.GraphicLayer layer3;

	//ユーザー定義などからイベントを参照できるように設定
	public static string addTagName = "fadeout_image";
	
	public FadeOutImage()
	{
	}
	
	
	public override void initialize (ANovel.TAGData elm)
	{
		name = elm["tag"];
		
		List<ANovel.GraphicLayer> fg = ((LayerManager)main.layers).fore;

		// name1 is required; a missing key is not guarded here.
		layer1 = fg[MayohituInit.strageLayerConvert(elm["name1"])];
		
		if(elm.ContainsKey("name2")){
			layer2 = fg[MayohituInit.strageLayerConvert(elm["name2"])];
		}
		
		if(elm.ContainsKey("name3")){
			layer3 = fg[MayohituInit.strageLayerConvert(elm["name3"])];
		}

		// Defaults to 500.
		elm.setFloatValue("time",out limitTime,500);
			
		main.eventManager.addWaitEvent(this);

		completeTrigger = "fadeout_image";
	}

	public override void start ()
	{

		// Clearing the fade texture is what makes the transition end on nothing.
		layer1.image.fadeClear();
		if(layer2 != null){
			layer2.image.fadeClear();
		}
		if(layer3 != null){
			layer3.image.fadeClear();
		}

	}		
	
	public override void update (float tick)
	{

		timer += tick;

		// p rises from 0 at the start to 1 at limitTime; with a limit of 500, a timer of 250 gives
		// 0.5.
		float p = timer/limitTime;

		layer1.image.trans = p;
		if(layer2 != null){
			layer2.image.trans = p;
		}
		if(layer3 != null){
			layer3.image.trans = p;
		}
	}
	
	public override void end ()
	{
		// After fadeToMain the layer's main image is the cleared fade, so it is hidden with no
		// image and the normal shader.
		layer1.image.fadeToMain(true);
		layer1.image.trans = 0;
		
		layer1.visible = false;
		layer1.image.mat.shader = MayohituInit.normal;
		
		if(layer2 != null){
			layer2.image.fadeToMain(true);
			layer2.image.trans = 0;
			
			layer2.visible = false;
			layer2.image.mat.shader = MayohituInit.normal;
		}
		
		if(layer3 != null){
			layer3.image.fadeToMain(true);
			layer3.image.trans = 0;
			
			layer3.visible = false;
			layer3.image.mat.shader = MayohituInit.normal;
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
		return tick+timer > limitTime;
	}
}
