/*
 * Extends the image material so a character layer carries a face texture on top of its body
 * texture, once for the main side and once for the fade side. The constructor builds a material
 * from the EXCharaImage shader and binds five texture slots, each paired with an ANImagerParam
 * that tracks its size. backCopy, fadeToMain, copyParam and the clear methods move face and body
 * together between main and fade. store and restore add the two face textures, saved by name, and
 * their params to the saved data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ANovel.EX
{
	//キャラ表示専用イメージレイヤー
	//お顔が二重に保存できる
	public class EXCharaLayerMaterial : ANImageMaterial
	{
		public ANImagerParam mainFaceParam;
		public ANImagerParam fadeFaceParam;
		
		/// <summary>
		/// The material goes on whichever target spriteMode selects, but all five params are built
		/// against image in both cases.
		/// </summary>
		public EXCharaLayerMaterial(ANLayer layer,bool spriteMode = false):base(layer,spriteMode){
			if (!spriteMode){
				image.material = mat = new Material(Shader.Find("ANovel/EXCharaImage"));
			}else{
				sprit.material = mat = new Material(Shader.Find("ANovel/EXCharaImage"));
			}
			mainParam = new ANImagerParam(mat,"_MainTex",image,layer);
			mainFaceParam = new ANImagerParam(mat,"_MainFaceTex",image,layer);
			fadeParam = new ANImagerParam(mat,"_FadeTex",image,layer);
			fadeFaceParam = new ANImagerParam(mat,"_FadeFaceTex",image,layer);
			ruleParam = new ANImagerParam(mat,"_RuleTex",image,layer);
			mainTex = null;
			fadeTex = null;
			ruleTex = null;
			mainFaceTex = null;
			// The face setters pass null through ANUtility.texPaser and then read width and height
			// of its result, so each face param gets a size from the start.
			fadeFaceTex = null;
		}
		
		/// <summary>
		/// Reads back from the material, so the value is whatever was last set on _MainFaceTex; the
		/// setter keeps mainFaceParam's image size in step with the parsed texture.
		/// </summary>
		public Texture2D mainFaceTex{
			get{return mat.GetTexture("_MainFaceTex") as Texture2D;}
			set{Texture2D tex = ANUtility.texPaser(value);
				mat.SetTexture("_MainFaceTex",tex);
				mainFaceParam.setImageSize(tex.width,tex.height);}
		}
		public Texture2D fadeFaceTex{
			get{return mat.GetTexture("_FadeFaceTex") as Texture2D;}
			set{Texture2D tex = ANUtility.texPaser(value);
				mat.SetTexture("_FadeFaceTex",tex);
				fadeFaceParam.setImageSize(tex.width,tex.height);}
		}
		
		/// <summary>
		/// Face textures go through the setters, which reset the param sizes, so the params are
		/// copied afterwards to end with the source's values.
		/// </summary>
		public override void copyParam(ANImageMaterial im){
			base.copyParam(im);
			EXCharaLayerMaterial xim = im as EXCharaLayerMaterial;
			mainFaceTex = xim.mainFaceTex;
			fadeFaceTex = xim.fadeFaceTex;
			mainFaceParam.copyParam(xim.mainFaceParam);
			fadeFaceParam.copyParam(xim.fadeFaceParam);
		}
		
		public override void backCopy ()
		{
			base.backCopy();
			fadeFaceTex = mainFaceTex;
			fadeFaceParam.copyParam(mainFaceParam);
		}
		
		/// <summary>
		/// Promotes the fade side to main: textures, color, opacity and both params; the fade side
		/// is then emptied unless clear is false.
		/// </summary>
		public override void fadeToMain(bool clear = true){
			mainTex = fadeTex;
			mainFaceTex = fadeFaceTex;
			color = fadeColor;
			opacity = fadeOpacity;
			mainParam.copyParam(fadeParam);
			mainFaceParam.copyParam(fadeFaceParam);
			if (clear){fadeClear();}
		}
		
		public override void mainClear()
		{
			mainTex = null;
			mainFaceTex = null;
		}
		
		public override void fadeClear()
		{
			fadeTex = null;
			fadeFaceTex = null;
		}
		
		//保存
		override public void store(List<string> rl,StoreData dic)
		{
			base.store(rl,dic);
			// Faces are saved by texture name and their names are also added to rl, the list of
			// resources the save refers to.
			dic["mainFaceTex"] = mainFaceTex.name;
			dic["mainFaceParam"] = mainFaceParam.getSoreData();
			dic["fadeFaceTex"] = fadeFaceTex.name;
			dic["fadeFaceParam"] = fadeFaceParam.getSoreData();
			
			rl.Add(mainFaceTex.name);
			rl.Add(fadeFaceTex.name);
		}
		//復帰
		override public void restore(StoreData dic)
		{
			base.restore(dic);
			// Textures are resolved again by name through ANStorage; the setters reset each
			// param's image size, and the saved param data is applied afterwards.
			mainFaceTex = ANStorage.getResouse(dic.getString("mainFaceTex")) as Texture2D;
			fadeFaceTex = ANStorage.getResouse(dic.getString("fadeFaceTex")) as Texture2D;
			mainFaceParam.resotre(ANUtility.getJsonStoreData(dic.getString("mainFaceParam")));
			fadeFaceParam.resotre(ANUtility.getJsonStoreData(dic.getString("fadeFaceParam")));
		}
	}
}
