/*
 * Fades out every character layer at once, covering fore layers 1 through 7, and leaves the others
 * untouched. start clears each fade texture and switches on the layer's transition, update raises
 * trans for all of them together, and end hides them with the normal shader. Then every back layer
 * copies its fore layer, has its textures cleared and gets the normal shader too.
 */
using UnityEngine;
using System.Collections.Generic;


	
	public class HideImage : ANovel.ANEvent
	{

		List<ANovel.GraphicLayer> layers = new List<ANovel.GraphicLayer>();

		//ユーザー定義などからイベントを参照できるように設定
		public static string addTagName = "hide_image";
		
		public HideImage()
		{

		}
		
		
		public override void initialize (ANovel.TAGData elm)
		{
			name = elm["tag"];

			//発表側のトリガーを設定する、名前と受け手が使えるトリガーは違うので注意
			completeTrigger = elm["tag"];
			
			List<ANovel.GraphicLayer> fg = ((LayerManager)main.layers).fore;

			// Takes fore indices 1..7, so at least eight fore layers must exist; index 0 is left
			// alone.
			for(int i=1;i < 8;i++){
				layers.Add(fg[i]);
			}

			// Defaults to 300.
			elm.setFloatValue("time",out limitTime,300);
			
			//フェード系のSTAYは途中キャンセルできなくする
			main.eventManager.addWaitEvent(this);

		}

		public override void start ()
		{
			foreach(ANovel.GraphicLayer layer in layers){
				// With the fade texture cleared, each layer fades toward empty.
				layer.image.fadeClear();
				layer.trans = true;
			}
		}		
		
		public override void update (float tick)
		{

			timer += tick;

			// The same p is applied to all seven layers; with a limit of 300, a timer of 150 gives
			// 0.5.
			float p = timer/limitTime;
			foreach(ANovel.GraphicLayer layer in layers){
				layer.image.trans = p;
			}
		}
		
		public override void end ()
		{
			foreach(ANovel.GraphicLayer layer in layers){
				// Makes the empty fade the main image, then hides the layer and resets its
				// transition so it starts clean.
				layer.image.fadeToMain(true);
				layer.visible = false;
				layer.image.trans = 0;
				layer.trans = false;
				layer.image.mat.shader = MayohituInit.normal;
			}

			List<ANovel.GraphicLayer> fg = ((LayerManager)main.layers).fore;
			List<ANovel.GraphicLayer> bg = ((LayerManager)main.layers).back;
			for (int i = 0; i < fg.Count; i++) {
				bg[i].copyParam(fg[i]);
				bg[i].image.mainClear();
				bg[i].image.fadeClear();
				bg[i].image.ruleClear();
				bg[i].image.mat.shader = MayohituInit.normal;
			}
		}
		
		public override bool endCheck (float tick)
		{
			return timer+tick > limitTime;
		}
	}
