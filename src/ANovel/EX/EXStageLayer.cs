/*
 * A stage layer that starts visible, can crop its image to the screen, and takes position,
 * rotation and zoom from an EXStage, storing zoom with the base layer data.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

namespace ANovel.EX
{
    public class EXStageLayer : EXLayer
    {

        public EXStageLayer()
        {
        }

        public override void Awake()
        {
            base.Awake();
            visible = true;
        }

        /// <summary>
        /// Centers the image on the screen shifted by the layer offset, then makes the layer
        /// screen-sized at origin. A 1600-wide image on a 1280-wide screen with left 0 gets image
        /// left -160; top is subtracted, not added.
        /// </summary>
        public void cutRect()
        {
            image.mainParam.left = -(image.mainParam.width - ANSystemConfig.scWidth) / 2f + left;
            image.mainParam.top = -(image.mainParam.height - ANSystemConfig.scHeight) / 2f - top;
            width = ANSystemConfig.scWidth;
            height = ANSystemConfig.scHeight;
            left = top = 0;
        }

        /// <summary>
        /// True when position, rotation or zoom differ; opacity is not compared.
        /// </summary>
        public bool changeCheck(EXStage stage)
        {
            if (stage.xoffset != this.left) { return true; }
            if (stage.yoffset != this.top) { return true; }
            if (stage.rotate != this.rotate) { return true; }
            if (stage.zoomx != this.zoomx) { return true; }
            if (stage.zoomy != this.zoomy) { return true; }
            return false;
        }

        //パラメータを基にレイヤーを変形
        public void setChangeParam(EXStage stage)
        {
            this.left = stage.xoffset;
            this.top = stage.yoffset;
            this.rotate = stage.rotate;
            this.zoomx = stage.zoomx;
            this.zoomy = stage.zoomy;

            // Uses the main texture when loaded, else the fade texture, reset to native size
            // before being scaled by zoom as a percentage.
            ANImagerParam param;
            if (!ANUtility.texNull(this.image.mainTex))
            {
                param = this.image.mainParam;
                param.setNaitiveSize();
                this.mainTexSizeToLayerSize();
            }
            else
            {
                param = this.image.fadeParam;
                param.setNaitiveSize();
                this.fadeTexSizeToLayerSize();
            }

            Vector2 size = new Vector2((zoomx / 100) * param.width, (zoomy / 100) * param.height);
            this.changeScale(size.x, size.y);
            param.setImageSize(size);
        }

        //データをストア
        public override void store(List<string> rl, StoreData dic)
        {
            base.store(rl, dic);
            //EXStageLayerだけのパラメータを設定
            dic["zoomx"] = (double)zoomx;
            dic["zoomy"] = (double)zoomy;
        }

        //データをリストア
        public override void restore(StoreData dic)
        {
            base.restore(dic);
            //EXStageLayerだけのパラメータを設定
            this.zoomx = dic.getFloat("zoomx");
            this.zoomy = dic.getFloat("zoomy");
        }

    }
}
