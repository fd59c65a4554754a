/*
 * Adds horizontal and vertical zoom, as percentages starting at 100, to a graphic layer; copyParam
 * carries zoom only from another EXLayer, and restore moves the shared layer index past the
 * restored layer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ANovel.EX
{
	//Graphicレイヤに屑ズーム対応する機能。
	//EXレイヤをもってるかどうかで判定
	public class EXLayer : GraphicLayer
	{
		public float zoomx = 100;
		
		public float zoomy = 100;
		
		public EXLayer():base(){}

		//ズームもコピー
		public override void copyParam(GraphicLayer src)
		{
			base.copyParam(src);
			EXLayer ex = src as EXLayer;
			if (ex != null){zoomx = ex.zoomx; zoomy = ex.zoomy;}
		}

		//復元したレイヤーより後に作るものが上になるように
		public override void restore(StoreData dic)
		{
			base.restore(dic);
			EXLayerManager.index = System.Math.Max(EXLayerManager.index, index + 1);
		}
	}
}
