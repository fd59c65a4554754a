/*
 * An image layer that treats its texture size as its layer size and takes offset, rotation,
 * opacity, width and height from an EXImage; changeCheck compares those values and setChangeParam
 * copies them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ANovel.EX
{
	/// <summary>
	/// Ex image layer.
	/// スクリーンモード追加用
	/// </summary>
	public class EXImageLayer : EXLayer {
		public EXImageLayer():base(){}
		
		public override void Awake()
		{
			base.Awake();
			texSizeEqualLayerSize = true;//スクリーンモード用の処置
			visible = true;
		}
		
		public bool changeCheck(EXImage image){
			return image.xoffset != left || image.yoffset != top || image.rotate != rotate || image.opacity != this.image.opacity || image.width != width || image.height != height;
		}
		
		//屑ズーム機能対応
		public void setChangeParam(EXImage image){
			left = image.xoffset;
			top = image.yoffset;
			rotate = image.rotate;
			this.image.opacity = image.opacity;
			width = image.width;
			height = image.height;
		}
	}
}
