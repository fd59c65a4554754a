/*
 * A character layer that holds an EXCharaLayerMaterial so it can show a face over the body.
 * loadFaceTexture and loadFadeFaceTexture fill the two face slots from ANStorage, changeCheck
 * tells whether a character's offset, rotation, opacity or zoom differ from the layer's, and
 * setChangeParam copies them over and rescales. zoomx and zoomy are added to the saved data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ANovel.EX
{
	/// <summary>
	/// Ex character layer.
	/// キャラが乗るレイヤー管理にEXLayerを使う
	/// </summary>
	public class EXCharacterLayer : EXLayer
	{
		public EXCharacterLayer():base(){}
		
		public EXCharaLayerMaterial cImage{
			get{return image as EXCharaLayerMaterial;}
		}
		
		/// <summary>
		/// Builds its own material, transformer, a disabled Mask and font instead of calling the
		/// base Awake.
		/// </summary>
		public override void Awake()
		{
			image = new EXCharaLayerMaterial(this);
			transformer = new ANTransformUtility(gameObject);
			mask = gameObject.AddComponent<Mask>();
			mask.showMaskGraphic = true;
			mask.enabled = false;
			font =  new ANFont();
			visible = true;
		}
		
		public virtual bool loadFaceTexture(string name)
		{
			cImage.mainFaceTex = ANStorage.getResouse(name) as Texture2D;
			// Returns false when the name did not give a usable texture, as judged by
			// ANUtility.texNull.
			return !ANUtility.texNull(cImage.mainFaceTex);
		}

		public virtual bool loadFadeFaceTexture(string name)
		{
			cImage.fadeFaceTex = ANStorage.getResouse(name) as Texture2D;
			return !ANUtility.texNull(cImage.fadeFaceTex);
		}
		
		public bool changeCheck(EXCharacter chara){
			return chara.xoffset != left || chara.yoffset != top || chara.rotate != rotate || chara.opacity != cImage.opacity || chara.zoomx != zoomx || chara.zoomy != zoomy;
		}
		
		//屑ズーム機能対応
		public void setChangeParam(EXCharacter chara,bool main = false){
			left = chara.xoffset;
			top = chara.yoffset;
			rotate = chara.rotate;
			cImage.opacity = chara.opacity;
			zoomx = chara.zoomx;
			zoomy = chara.zoomy;
			ANImagerParam p;
			// main picks the main param and main-texture sizing; otherwise the fade side is used.
			if (main){
				p = cImage.mainParam;
				p.setNaitiveSize();
				mainTexSizeToLayerSize();
			}else{
				p = cImage.fadeParam;
				p.setNaitiveSize();
				fadeTexSizeToLayerSize();
			}
			// Zoom is a percentage of native size: zoomx 150 with a native width of 200 gives 1.5
			// × 200 = 300, which is applied to both the layer scale and the param.
			Vector2 scl = new Vector2(zoomx/100f * p.width,zoomy/100f * p.height);
			changeScale(scl.x,scl.y);
			p.setImageSize(scl);
		}
		
		//保存
		override public void store(List<string> rl,StoreData dic)
		{
			base.store(rl,dic);
			dic["zoomx"] = (double)zoomx;
			dic["zoomy"] = (double)zoomy;
		}
		//復帰
		override public void restore(StoreData dic)
		{
			base.restore(dic);
			zoomx = dic.getFloat("zoomx");
			zoomy = dic.getFloat("zoomy");
		}
	}

}
