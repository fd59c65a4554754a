/*
 * Drives one layer's picture through its own material on the ANovel/MainImage shader. The material
 * has three texture slots (main, fade and rule) and a _Trans value that blends main toward fade.
 * Each slot has an ANImagerParam for position and size, and that param is reset to the texture's
 * size whenever the slot's texture is set. backCopy copies main into fade, and fadeToMain moves
 * fade back into main, so fade can hold the next picture while trans runs. Color and opacity live
 * in fields and are pushed to the RawImage's color; store and restore cover textures by name,
 * params, shader, colors, trans and visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace ANovel
{
    /// <summary>
    /// レイヤーの画像、メイン・フェード・ルールの3枚のテクスチャを持つ
    /// transが0でメイン、1でフェード(ルール画像があればその順に切り替わる)
    /// </summary>
    public class ANImageMaterial
    {
        public RawImage image;
        /// <summary>
        /// Set only in sprite mode, in which case image is null; visible chooses between the two.
        /// </summary>
        public SpriteRenderer sprit;
        public Material mat;
        public ANImagerParam mainParam;
        public ANImagerParam fadeParam;
        public ANImagerParam ruleParam;

        /// <summary>
        /// Backing values for color and opacity; opacity runs from 0 to 255.
        /// </summary>
        Color color_t = Color.white;
        float opacity_t = 255;
        /// <summary>
        /// Values that fadeToMain applies to main. They are never pushed to the image directly.
        /// </summary>
        public Color fadeColor = Color.white;
        public float fadeOpacity = 255;

        /// <summary>
        /// Adds a RawImage, or a SpriteRenderer in sprite mode, to the layer's GameObject. Each
        /// call builds a new Material, so texture and trans changes stay with this layer.
        /// </summary>
        public ANImageMaterial( ANLayer layer, bool spriteMode = false )
        {
            if ( !spriteMode )
            {
                image = layer.gameObject.AddComponent<RawImage>();
                image.material = mat = new Material( Shader.Find( "ANovel/MainImage" ) );
            }
            else
            {
                sprit = layer.gameObject.AddComponent<SpriteRenderer>();
                sprit.material = mat = new Material( Shader.Find( "ANovel/MainImage" ) );
            }
            // The params must exist before the texture setters below run, because setTexture
            // writes each slot's size into its param.
            mainParam = new ANImagerParam( mat, "_MainTex", image, layer );
            fadeParam = new ANImagerParam( mat, "_FadeTex", image, layer );
            ruleParam = new ANImagerParam( mat, "_RuleTex", image, layer );
            // Every slot goes through its setter, and trans 0 makes main the slot that shows.
            mainTex = null;
            fadeTex = null;
            ruleTex = null;
            trans = 0;
        }

        public Texture2D mainTex
        {
            get { return mat.GetTexture( "_MainTex" ) as Texture2D; }
            set { setTexture( "_MainTex", mainParam, value ); }
        }

        public Texture2D fadeTex
        {
            get { return mat.GetTexture( "_FadeTex" ) as Texture2D; }
            // Also resets fadeOpacity to the current main opacity. Code that copies fadeOpacity
            // must therefore set it after fadeTex, as copyValue and restore do.
            set { setTexture( "_FadeTex", fadeParam, value ); fadeOpacity = opacity; }
        }

        public Texture2D ruleTex
        {
            get { return mat.GetTexture( "_RuleTex" ) as Texture2D; }
            set { setTexture( "_RuleTex", ruleParam, value ); }
        }

        /// <summary>
        /// The value passes through ANUtility.texPaser before going into the material. The slot's
        /// param then takes the size of the texture that texPaser returned, as both native and
        /// display size, so any earlier display size is lost.
        /// </summary>
        void setTexture( string property, ANImagerParam param, Texture2D value )
        {
            Texture2D tex = ANUtility.texPaser( value );
            mat.SetTexture( property, tex );
            param.setImageSize( tex.width, tex.height );
        }

        public Color color
        {
            get { return color_t; }
            set
            {
                color_t = value;
                applyColor();
            }
        }

        /// <summary>
        /// 不透明度 0-255
        /// </summary>
        public float opacity
        {
            get { return opacity_t; }
            set
            {
                opacity_t = value;
                applyColor();
            }
        }

        /// <summary>
        /// Alpha comes from opacity and the alpha of color_t is ignored. Example: opacity 128 gives
        /// alpha 128/255, about 0.502. In sprite mode no image exists, so color and opacity are
        /// only stored.
        /// </summary>
        void applyColor()
        {
            if ( image != null )
            {
                image.color = new Color( color_t.r, color_t.g, color_t.b, opacity_t / 255f );
            }
        }

        /// <summary>
        /// メインからフェードへの進み具合 0-1
        /// </summary>
        public float trans
        {
            // The value lives only in the material, so reading it back returns whatever was last
            // set there.
            get { return mat.GetFloat( "_Trans" ); }
            set { mat.SetFloat( "_Trans", value ); }
        }

        public bool visible
        {
            get { return image != null ? image.enabled : sprit.enabled; }
            set
            {
                if ( image != null ) image.enabled = value;
                else sprit.enabled = value;
            }
        }

        /// <summary>
        /// Textures are copied first. Because their setters reset the param sizes and fadeOpacity,
        /// copyValue runs afterwards to bring back the source's values.
        /// </summary>
        public virtual void copyParam( ANImageMaterial im )
        {
            mainTex = im.mainTex;
            fadeTex = im.fadeTex;
            ruleTex = im.ruleTex;
            copyValue( im );
        }

        /// <summary>
        /// テクスチャ以外の値をコピー
        /// </summary>
        public void copyValue( ANImageMaterial im )
        {
            mainParam.copyParam( im.mainParam );
            fadeParam.copyParam( im.fadeParam );
            ruleParam.copyParam( im.ruleParam );
            // The shader is copied too, so both materials end up using the same shader.
            mat.shader = im.mat.shader;
            color = im.color;
            opacity = im.opacity;
            fadeColor = im.fadeColor;
            fadeOpacity = im.fadeOpacity;
            trans = im.trans;
        }

        /// <summary>
        /// メインをフェードにコピー
        /// </summary>
        public virtual void backCopy()
        {
            // The fadeTex setter resets fadeParam and fadeOpacity, so the two lines after it then
            // overwrite both with main's values.
            fadeTex = mainTex;
            fadeParam.copyParam( mainParam );
            fadeColor = color;
            fadeOpacity = opacity;
        }

        /// <summary>
        /// フェードをメインに移す
        /// </summary>
        public virtual void fadeToMain( bool clear = true )
        {
            // The mainTex setter resets mainParam, and copyParam then restores fade's size and
            // position. With clear set, fadeClear empties the fade slot and resets fadeOpacity to
            // the new opacity.
            mainTex = fadeTex;
            color = fadeColor;
            opacity = fadeOpacity;
            mainParam.copyParam( fadeParam );
            if ( clear )
            {
                fadeClear();
            }
        }

        public virtual void mainClear()
        {
            mainTex = null;
        }

        public virtual void fadeClear()
        {
            fadeTex = null;
        }

        public void ruleClear()
        {
            ruleTex = null;
        }

        public virtual void store( List<string> rl, StoreData dic )
        {
            // Only texture names are saved. The same names are added to rl so they are collected
            // with the saved state.
            dic["mainTex"] = mainTex.name;
            dic["fadeTex"] = fadeTex.name;
            dic["ruleTex"] = ruleTex.name;
            dic["mainParam"] = mainParam.getSoreData();
            dic["fadeParam"] = fadeParam.getSoreData();
            dic["ruleParam"] = ruleParam.getSoreData();
            dic["shader"] = mat.shader.name;
            // Six values: main r, g and b, then fade r, g and b. Alpha is carried by opacity and
            // fadeOpacity instead.
            dic["color"] = JsonMapper.ToJson( new double[] { color.r, color.g, color.b, fadeColor.r, fadeColor.g, fadeColor.b } );
            dic["opacity"] = (double)opacity;
            dic["fadeOpacity"] = (double)fadeOpacity;
            dic["trans"] = (double)trans;
            dic["visible"] = visible;

            rl.Add( mainTex.name );
            rl.Add( fadeTex.name );
            rl.Add( ruleTex.name );
        }

        public virtual void restore( StoreData dic )
        {
            // Textures are looked up by name and restored before the params and fadeOpacity,
            // because their setters would overwrite those values.
            mainTex = ANStorage.getResouse( dic.getString( "mainTex" ) ) as Texture2D;
            fadeTex = ANStorage.getResouse( dic.getString( "fadeTex" ) ) as Texture2D;
            ruleTex = ANStorage.getResouse( dic.getString( "ruleTex" ) ) as Texture2D;
            mainParam.resotre( ANUtility.getJsonStoreData( dic.getString( "mainParam" ) ) );
            fadeParam.resotre( ANUtility.getJsonStoreData( dic.getString( "fadeParam" ) ) );
            ruleParam.resotre( ANUtility.getJsonStoreData( dic.getString( "ruleParam" ) ) );
            mat.shader = Shader.Find( dic.getString( "shader" ) );
            double[] c = JsonMapper.ToObject<double[]>( dic.getString( "color" ) );
            // new Color with three arguments gives alpha 1.
            color = new Color( (float)c[0], (float)c[1], (float)c[2] );
            fadeColor = new Color( (float)c[3], (float)c[4], (float)c[5] );
            opacity = dic.getFloat( "opacity" );
            fadeOpacity = dic.getFloat( "fadeOpacity" );
            trans = dic.getFloat( "trans" );
            visible = dic.getBool( "visible" );
        }
    }

    /// <summary>
    /// テクスチャ1枚分の表示情報、left,topはレイヤー内の位置
    /// </summary>
    public class ANImagerParam
    {
        /// <summary>
        /// left and top place the texture inside the layer; width and height are its display size.
        /// </summary>
        public float left;
        public float top;
        public float width;
        public float height;
        //テクスチャ本来のサイズ
        public int naitiveWidth;
        public int naitiveHeight;

        public ANImagerParam( Material mat, string texProperty, RawImage image, ANLayer layer )
        {
        }

        /// <summary>
        /// テクスチャのサイズ
        /// </summary>
        public void setImageSize( int w, int h )
        {
            naitiveWidth = w;
            naitiveHeight = h;
            width = w;
            height = h;
        }

        /// <summary>
        /// 表示サイズ
        /// </summary>
        public void setImageSize( Vector2 size )
        {
            width = size.x;
            height = size.y;
        }

        /// <summary>
        /// Example: native 800x600 shown at 400x300 returns to 800x600.
        /// </summary>
        public void setNaitiveSize()
        {
            width = naitiveWidth;
            height = naitiveHeight;
        }

        public void copyParam( ANImagerParam param )
        {
            left = param.left;
            top = param.top;
            width = param.width;
            height = param.height;
            naitiveWidth = param.naitiveWidth;
            naitiveHeight = param.naitiveHeight;
        }

        /// <summary>
        /// Returns the fields as the StoreData string form; resotre reads the same keys back.
        /// </summary>
        public string getSoreData()
        {
            StoreData dic = new StoreData();
            dic["left"] = (double)left;
            dic["top"] = (double)top;
            dic["width"] = (double)width;
            dic["height"] = (double)height;
            dic["naitiveWidth"] = naitiveWidth;
            dic["naitiveHeight"] = naitiveHeight;
            return dic.ToString();
        }

        public void resotre( StoreData dic )
        {
            left = dic.getFloat( "left" );
            top = dic.getFloat( "top" );
            width = dic.getFloat( "width" );
            height = dic.getFloat( "height" );
            naitiveWidth = dic.getInt( "naitiveWidth" );
            naitiveHeight = dic.getInt( "naitiveHeight" );
        }
    }

    /// <summary>
    /// フォント情報
    /// </summary>
    public class ANFont
    {
        public string face = string.Empty;
        /// <summary>
        /// Default height is 24.
        /// </summary>
        public int height = 24;
        public bool shadow;

        public ANFont()
        {
        }
    }
}
