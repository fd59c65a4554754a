/*
 * Layers are MonoBehaviours whose picture is an ANImageMaterial on the same GameObject. ANLayer
 * holds position, size and a visible flag that it pushes into the image. GraphicLayer adds
 * rotation, a back-screen flag and a trans flag, so a back layer shows only during a transition.
 * It also writes position, size and rotation to the transform in each LateUpdate. creatLayer
 * builds the GameObject and adds the layer, whose Awake creates the image, mask and font, and only
 * then parents it. Layers copy, compare and serialize themselves for transitions and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ANovel
{
    /// <summary>
    /// レイヤーの基底クラス
    /// left,topは画面中央からのレイヤー中央の位置(px、下向きが正)
    /// </summary>
    public class ANLayer : MonoBehaviour
    {
        /// <summary>
        /// Assigned in GraphicLayer.Awake; the visible setter uses it, so it must be set before
        /// visible is first changed.
        /// </summary>
        public ANImageMaterial image { get; set; }
        public float left;
        public float top;
        public float width;
        public float height;
        bool visible_t;

        public bool visible
        {
            get { return visible_t; }
            set
            {
                visible_t = value;
                showImage();
            }
        }

        //表示の反映
        protected virtual void showImage()
        {
            // Front-screen version: the image simply follows the visible flag.
            image.visible = visible_t;
        }

        /// <summary>
        /// 親の下にレイヤーを作る
        /// </summary>
        public static T creatLayer<T>( GameObject parent, string name, bool back ) where T : GraphicLayer
        {
            GameObject obj = new GameObject( name );
            obj.AddComponent<RectTransform>();
            //親(SubLayers)が非表示でもAwakeを済ませてから入れる
            T layer = obj.AddComponent<T>();
            obj.transform.SetParent( parent.transform );
            // back must be set before the visible reassignment below, which calls showImage again.
            layer.back = back;
            //裏画面ならトランジションまで隠れる
            layer.visible = layer.visible;
            return layer;
        }

        public void loadTexture( string storage )
        {
            // The as cast gives null when the resource is not a Texture2D.
            image.mainTex = ANStorage.getResouse( storage ) as Texture2D;
        }

        /// <summary>
        /// Takes the main slot's display size, which is the texture's own size right after a load.
        /// </summary>
        public void mainTexSizeToLayerSize()
        {
            width = image.mainParam.width;
            height = image.mainParam.height;
        }
    }

    /// <summary>
    /// 画像を表示するレイヤー
    /// </summary>
    public class GraphicLayer : ANLayer
    {
        public float rotate;
        bool trans_t;
        //テクスチャをレイヤーサイズに合わせる
        public bool texSizeEqualLayerSize;
        //裏画面のレイヤー
        public bool back;
        //作成順
        public int index;
        public RectTransform rt;
        public GraphicLayer pear;
        public ANTransformUtility transformer;
        public Mask mask;
        public ANFont font;

        public GraphicLayer()
        {
        }

        /// <summary>
        /// トランジション中、裏画面のレイヤーはこの間だけ表示される
        /// </summary>
        public bool trans
        {
            get { return trans_t; }
            set
            {
                trans_t = value;
                showImage();
            }
        }

        protected override void showImage()
        {
            // Example: visible, back and trans false means hidden; setting trans true shows it. A
            // front layer shows whenever visible is true.
            image.visible = visible && ( !back || trans_t );
        }

        public virtual void Awake()
        {
            // image is created first because the visible assignment at the end of Awake calls
            // showImage, which reads it.
            image = new ANImageMaterial( this );
            transformer = new ANTransformUtility( gameObject );
            // The mask starts disabled with its graphic shown, so it clips nothing until enabled.
            mask = gameObject.AddComponent<Mask>();
            mask.showMaskGraphic = true;
            mask.enabled = false;
            font = new ANFont();
            visible = false;
        }

        //位置とサイズを表示に反映
        public virtual void LateUpdate()
        {
            transformer.sizeDelta = new Vector2( width, height );
            // top counts downward and anchoredPosition y counts upward, hence the negation.
            // Example: top 100 becomes y -100. rotate is in degrees around z.
            transformer.anchoredPosition = new Vector2( left, -top );
            transform.localEulerAngles = new Vector3( 0, 0, rotate );
        }

        public void loadFadeTexture( string storage )
        {
            image.fadeTex = ANStorage.getResouse( storage ) as Texture2D;
        }

        public void loadRuleTexture( string storage )
        {
            image.ruleTex = ANStorage.getResouse( storage ) as Texture2D;
        }

        public void fadeTexSizeToLayerSize()
        {
            width = image.fadeParam.width;
            height = image.fadeParam.height;
        }

        /// <summary>
        /// Changes only the layer size; the texture slot sizes are left as they are.
        /// </summary>
        public void changeScale( float w, float h )
        {
            width = w;
            height = h;
        }

        /// <summary>
        /// テクスチャを含めて全てコピー
        /// </summary>
        public void copyLayer( GraphicLayer src )
        {
            copyParam( src );
            image.copyParam( src.image );
        }

        /// <summary>
        /// テクスチャ以外をコピー
        /// </summary>
        public virtual void copyParam( GraphicLayer src )
        {
            left = src.left;
            top = src.top;
            width = src.width;
            height = src.height;
            rotate = src.rotate;
            // trans is set before visible, and both setters call showImage, so the final
            // visibility reflects both copied values.
            trans = src.trans;
            texSizeEqualLayerSize = src.texSizeEqualLayerSize;
            visible = src.visible;
            image.copyValue( src.image );
        }

        /// <summary>
        /// テクスチャのクロスフェードだけで変化できるか
        /// </summary>
        public bool checkOnlyTrans( GraphicLayer other )
        {
            // Uses exact float equality. Textures, color and shader are not compared.
            return visible == other.visible && left == other.left && top == other.top
                && width == other.width && height == other.height && rotate == other.rotate
                && image.opacity == other.image.opacity;
        }

        public string getStoreData( List<string> rl )
        {
            StoreData dic = new StoreData();
            store( rl, dic );
            return dic.ToString();
        }

        public virtual void store( List<string> rl, StoreData dic )
        {
            dic["left"] = (double)left;
            dic["top"] = (double)top;
            dic["width"] = (double)width;
            dic["height"] = (double)height;
            dic["rotate"] = (double)rotate;
            dic["visible"] = visible;
            dic["trans"] = trans;
            dic["texSizeEqualLayerSize"] = texSizeEqualLayerSize;
            dic["index"] = index;
            StoreData im = new StoreData();
            image.store( rl, im );
            dic["image"] = im.ToString();
        }

        public virtual void restore( StoreData dic )
        {
            left = dic.getFloat( "left" );
            top = dic.getFloat( "top" );
            width = dic.getFloat( "width" );
            height = dic.getFloat( "height" );
            rotate = dic.getFloat( "rotate" );
            // image.restore sets the image's visibility from its own saved data afterwards, so
            // that saved value decides what shows.
            visible = dic.getBool( "visible" );
            trans = dic.getBool( "trans" );
            texSizeEqualLayerSize = dic.getBool( "texSizeEqualLayerSize" );
            index = dic.getInt( "index" );
            image.restore( ANUtility.getJsonStoreData( dic.getString( "image" ) ) );
        }
    }

    /// <summary>
    /// 背景レイヤー
    /// </summary>
    public class BGLayer : GraphicLayer
    {
    }
}
