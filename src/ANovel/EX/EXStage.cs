/*
 * Keeps a background stage as a component on the layer manager's GameObject. Tag attributes choose
 * a stage from envInfo.stages and a time slot from envInfo.times. The choice goes into stateInfo
 * for the picture being applied and into aheadInfo for a copy that runs ahead. getFileName turns a
 * recorded choice into the stage's image name with TIME replaced by the slot's prefix, and
 * setTexture loads that file into the fore or back EXStageLayer. store and restore write both
 * layers and the base parameters as JSON and rebuild them.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace ANovel.EX
{
    /// <summary>
    /// ステージ(背景)、envinitのstagesのどれかと、timesの時間帯を持つ
    /// 画像名のTIMEを時間帯のprefixに置き換える
    /// </summary>
    public class EXStage : EXObject
    {
        /// <summary>
        /// Every stage and time lookup below indexes into this, and Initialize reads its
        /// defaultTime, so it must be set before Initialize runs.
        /// </summary>
        public EnvinitInfo envInfo;

        public EXStage()
            : base()
        {
        }

        public static EXStage craetStage(EXLayerManager layers, EnvinitInfo info)
        {
            // The stage is added as a component on the layer manager's own GameObject; no separate
            // object is created.
            EXStage ins = layers.gameObject.AddComponent<EXStage>();
            ins.envInfo = info;
            ins.layers = layers;
            // objName prefixes the layer names, giving stage-fore and stage-back.
            ins.objName = "stage";
            // Initialize comes last because it reads envInfo.defaultTime, which was assigned just
            // above.
            ins.Initialize();
            return ins;
        }

        public override EXLayer craetLayer(bool back = false)
        {
            // Only fore takes a number from the shared counter EXLayerManager.index, which goes up
            // by one for each fore created.
            if (!back)
            {
                fore = ANLayer.creatLayer<EXStageLayer>(gameObject, objName + "-fore", false);
                fore.index = EXLayerManager.index++;
                return fore;
            }
            // Outside a transition, back is a child of this object. During one
            // (layers.begintrans), it goes under layers.sublayer and first copies fore, so the
            // transition starts from the current picture. In both branches, fore and back point at
            // each other through pear.
            if (!layers.begintrans)
            {
                this.back = ANLayer.creatLayer<EXStageLayer>(gameObject, objName + "-back", true);
                this.fore.pear = this.back;
                this.back.pear = this.fore;
            }
            else
            {
                this.back = ANLayer.creatLayer<EXStageLayer>(layers.sublayer.gameObject, objName + "-back", true);
                // During a transition with no fore, back stays empty and unpaired.
                if (fore != null)
                {
                    this.back.copyLayer(fore);
                    this.fore.pear = this.back;
                    this.back.pear = this.fore;
                }
            }
            return this.back;
        }

        public override void Initialize()
        {
            base.Initialize();
            stateInfo["stage"] = string.Empty;
            // A null defaultTime becomes an empty string, so the time key always exists when
            // getFileName indexes it.
            stateInfo["time"] = envInfo.defaultTime ?? string.Empty;
            // aheadInfo starts as a copy of stateInfo, so both describe the same picture until
            // UpdateAheadInfo runs.
            aheadInfo["stage"] = stateInfo["stage"];
            aheadInfo["time"] = stateInfo["time"];
        }

        //呼び出し情報から、ステージと時間帯、位置を更新する
        public void UpdateParam(TAGData param)
        {
            Dictionary<string, string> list = getUpdateParam(param);
            if (list.ContainsKey("stage"))
            {
                stateInfo["stage"] = list["stage"];
                // Choosing a stage resets the position to that stage's xoff/yoff; xpos/ypos below
                // can still override it in the same tag. An explicit stage attribute is taken
                // unchecked, so it must be a key of envInfo.stages or this lookup throws.
                xoffset = envInfo.stages[list["stage"]].xoff;
                yoffset = envInfo.stages[list["stage"]].yoff;
            }
            if (list.ContainsKey("time"))
            {
                stateInfo["time"] = list["time"];
            }

            // Passing by ref lets setInt write the attribute value straight into the field.
            param.setInt("xpos", ref xoffset);
            param.setInt("ypos", ref yoffset);
            param.setInt("rotate", ref rotate);
            // scale sets both axes and takes priority; xscale/yscale are read only without it. For
            // example, scale=150 gives zoomx=zoomy=150. int.Parse throws if the value is not an
            // integer.
            if (param.ContainsKey("scale"))
            {
                zoomx = int.Parse(param["scale"]);
                zoomy = zoomx;
            }
            else
            {
                param.setInt("xscale", ref zoomx);
                param.setInt("yscale", ref zoomy);
            }
        }

        public void UpdateAheadInfo(TAGData param)
        {
            // Only stage and time entries are copied, so aheadInfo keeps its earlier values for
            // whatever a tag leaves out. Position and scale are not tracked ahead.
            foreach (KeyValuePair<string, string> kvp in getUpdateParam(param))
            {
                aheadInfo[kvp.Key] = kvp.Value;
            }
        }

        //stage属性かタグ名か属性名でステージ、属性名で時間帯
        Dictionary<string, string> getUpdateParam(TAGData param)
        {
            // A time is any attribute key found in envInfo.times. If several keys match, the last
            // one in Keys order wins.
            Dictionary<string, string> rv = new Dictionary<string, string>();
            if (param.ContainsKey("stage"))
            {
                rv["stage"] = param["stage"];
            }
            else if (param.ContainsKey("tag") && envInfo.stages.ContainsKey(param["tag"]))
            {
                rv["stage"] = param["tag"];
            }
            foreach (string key in param.Keys)
            {
                // The ContainsKey guard keeps the first matching key and never overrides a stage
                // attribute or tag name.
                if (!rv.ContainsKey("stage") && envInfo.stages.ContainsKey(key))
                {
                    rv["stage"] = key;
                }
                // With no times table, no time is ever chosen and the current one stays.
                if (envInfo.times != null && envInfo.times.ContainsKey(key))
                {
                    rv["time"] = key;
                }
            }
            return rv;
        }

        public string[] getImageFileName()
        {
            return getFileName(stateInfo);
        }

        public string[] getAheadFileName()
        {
            return getFileName(aheadInfo);
        }

        string[] getFileName(Dictionary<string, string> param)
        {
            // An unknown stage gives an empty array, so callers that read [0] need a known stage.
            if (!envInfo.stages.ContainsKey(param["stage"]))
            {
                return new string[0];
            }
            string prefix = string.Empty;
            // With an unknown time or no times table, the prefix stays empty and TIME is removed.
            // For example, image room_TIME with prefix n gives room_n; without a prefix it gives
            // room_.
            if (envInfo.times != null && envInfo.times.ContainsKey(param["time"]))
            {
                prefix = envInfo.times[param["time"]].prefix;
            }
            // Replace changes every occurrence of TIME in the name.
            return new string[] { envInfo.stages[param["stage"]].image.Replace("TIME", prefix) };
        }

        public override void setTexture(bool fore, bool main)
        {
            // main true loads the main texture; false loads the fade texture that transitions
            // blend toward. Either way the layer is resized to the texture before this object is
            // passed to setChangeParam.
            EXStageLayer layer = (fore ? this.fore : this.back) as EXStageLayer;
            // Reads stateInfo, not aheadInfo, and takes element 0, so a known stage must be
            // recorded.
            string file = getImageFileName()[0];
            if (main)
            {
                layer.loadTexture(file);
                layer.mainTexSizeToLayerSize();
            }
            else
            {
                layer.loadFadeTexture(file);
                layer.fadeTexSizeToLayerSize();
            }
            layer.setChangeParam(this);
        }

        public void setActionResult(EXStageLayer layer)
        {
            // Copies the layer's position, rotation, opacity and zoom back after an action,
            // truncating each to int. For example, left 12.7 becomes 12.
            xoffset = (int)layer.left;
            yoffset = (int)layer.top;
            rotate = (int)layer.rotate;
            opacity = (int)layer.image.opacity;
            zoomx = (int)layer.zoomx;
            zoomy = (int)layer.zoomy;
        }

        /// <summary>
        /// 情報の保存
        /// </summary>
        /// <param name="rl"></param>
        public override string store(List<string> rl)
        {
            StoreData dic = new StoreData();
            // Each layer is stored only if present; restore uses the presence of each key to
            // decide what to recreate.
            if (fore != null)
            {
                dic["fore"] = fore.getStoreData(rl);
            }
            if (back != null)
            {
                dic["back"] = back.getStoreData(rl);
            }
            // Base parameters go into the same dictionary beside fore and back.
            defaultParamStore(dic);
            return JsonMapper.ToJson(dic);
        }

        /// <summary>
        /// 情報の復元
        /// </summary>
        /// <param name="dic"></param>
        public override void restore(StoreData dic)
        {
            // Existing layers are deleted first so the restored ones replace them.
            if (fore != null)
            {
                deleteForeLayer();
            }
            if (back != null)
            {
                deleteBackLayer();
            }
            if (dic.ContainsKey("fore"))
            {
                // fore is recreated before back because back's creation pairs it with fore.
                craetLayer().restore(ANUtility.getJsonStoreData(dic.getString("fore")));
            }
            if (dic.ContainsKey("back"))
            {
                // craetLayer(true) checks layers.begintrans, so where back is parented depends on
                // the state at restore time.
                craetLayer(true).restore(ANUtility.getJsonStoreData(dic.getString("back")));
            }
            defaultParamRestore(dic);
        }
    }
}
