/*
 * ANLayerManager is a base with empty virtual hooks for ordering, lookup and saving.
 * SubLayerManager holds the next screen's layers for a whole-screen transition. It stays inactive
 * until MainCopyLayer.startCopyCamera activates it, orders its layers from tempMainLayer, and
 * destroys them in deleteTempLayers. MainCopyLayer is a child object created in
 * SubLayerManager.Awake. It renders through its own Camera into a screen-sized RenderTexture and
 * shows that texture in a RawImage, whose material's trans, rule texture and vague drive the
 * transition. endCopyCamera drops the texture and deactivates the sub layers again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace ANovel
{
    /// <summary>
    /// レイヤーをまとめるクラスの基底
    /// </summary>
    public class ANLayerManager : MonoBehaviour
    {
        public bool begintrans;
        public bool endtrans;

        public ANLayerManager()
        {
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// 表示順の並び替え
        /// </summary>
        public virtual void indexChange()
        {
        }

        public virtual ANLayer GetLayer( Dictionary<string, string> elm )
        {
            // The base has no layers, so both lookups return null.
            return null;
        }

        public virtual ANLayer GetLayer( string layer )
        {
            return null;
        }

        public virtual string store( List<string> rl )
        {
            // The base saves an empty JSON list.
            return JsonMapper.ToJson( new List<string>() );
        }

        public virtual void restore( List<string> dic )
        {
        }
    }

    /// <summary>
    /// 画面全体のトランジション用、次の画面のレイヤーを一時的に持つ
    /// コピーの間だけ表示される
    /// </summary>
    public class SubLayerManager : ANLayerManager
    {
        public List<GraphicLayer> tempMainLayer = new List<GraphicLayer>();
        public MainCopyLayer copyLayer;

        public void Awake()
        {
            // The copy object is built, and its Awake runs, while this object is still active.
            // Deactivating it at the end then hides the copy along with the sub layers, since it
            // is a child.
            GameObject obj = new GameObject( "copy" );
            obj.AddComponent<RectTransform>();
            obj.transform.SetParent( transform );
            copyLayer = obj.AddComponent<MainCopyLayer>();
            copyLayer.sublayer = this;
            gameObject.SetActive( false );
        }

        /// <summary>
        /// tempMainLayerの順に並べる
        /// </summary>
        public override void indexChange()
        {
            // Each layer is moved to the end in list order. Example: [a, b, c] ends with c last,
            // and a later sibling draws over earlier ones in UI.
            foreach ( GraphicLayer layer in tempMainLayer )
            {
                layer.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// 一時レイヤーを削除する
        /// </summary>
        public void deleteTempLayers()
        {
            foreach ( GraphicLayer layer in tempMainLayer )
            {
                // Destroy takes effect at the end of the frame, while the list is cleared right
                // away.
                GameObject.Destroy( layer.gameObject );
            }
            tempMainLayer.Clear();
        }
    }

    /// <summary>
    /// 次の画面(SubLayers)をコピーして今の画面の上に重ねる
    /// transが0から1で次の画面が現れる、ルール画像があればその暗い所から、vagueはその境目のぼかし幅
    /// </summary>
    public class MainCopyLayer : MonoBehaviour
    {
        public Camera main;
        public RawImage image;
        public SubLayerManager sublayer;

        public void Awake()
        {
            main = gameObject.AddComponent<Camera>();
            image = gameObject.AddComponent<RawImage>();
            image.material = new Material( Shader.Find( "ANovel/MainImage" ) );
            // The copy covers the full screen size from ANSystemConfig.
            GetComponent<RectTransform>().sizeDelta = new Vector2( ANSystemConfig.scWidth, ANSystemConfig.scHeight );
        }

        public Texture2D ruleTex
        {
            get { return image.material.GetTexture( "_RuleTex" ) as Texture2D; }
            set { image.material.SetTexture( "_RuleTex", value ); }
        }

        public float trans
        {
            get { return image.material.GetFloat( "_Trans" ); }
            set { image.material.SetFloat( "_Trans", value ); }
        }

        public float vague
        {
            get { return image.material.GetFloat( "_Vague" ); }
            set { image.material.SetFloat( "_Vague", value ); }
        }

        public void loadRuleTexture( string storage )
        {
            ruleTex = ANStorage.getResouse( storage ) as Texture2D;
        }

        /// <summary>
        /// 次の画面のコピーを開始
        /// </summary>
        public void startCopyCamera()
        {
            // Each start creates a new screen-sized RenderTexture with a 24-bit depth buffer.
            // trans and vague are reset so every transition begins from the same state.
            main.targetTexture = new RenderTexture( ANSystemConfig.scWidth, ANSystemConfig.scHeight, 24 );
            image.texture = main.targetTexture;
            trans = 0;
            vague = 64;
            // The sub layers are activated only now, so the copy camera has something to render.
            sublayer.gameObject.SetActive( true );
        }

        public void endCopyCamera()
        {
            // The rule texture and trans are cleared as well, so the next transition does not
            // reuse them.
            main.targetTexture = null;
            image.texture = null;
            ruleTex = null;
            trans = 0;
            sublayer.gameObject.SetActive( false );
        }
    }
}
