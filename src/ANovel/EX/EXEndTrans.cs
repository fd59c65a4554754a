/*
 * Closes a batch transition opened by EXBeginTrans. It flags the collected back layers for
 * transition, starts the copy camera on the sub-layer manager's copy layer, and drives the layer's
 * trans value from 0 towards 1 over limitTime. Settings come from a TransitionInfo returned by
 * EXLayerManager.GetTrans or, when there is none, from the tag's time, vague, rule, nosync and
 * canskip attributes. At the end each object's back layer is committed: a visible one is copied
 * onto the fore layer, otherwise the object is hidden. While the transition runs, the camera on
 * main.sound's game object clears to a colour rather than depth.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace ANovel.EX
{
    public class EXEndTrans : ANEvent
    {
        new public static string addTagName = "endtrans";
        EXLayerManager layers;
        TAGData param;
        bool redraw;
        bool rule;
        MainCopyLayer cLayer;

        public override void initialize(TAGData elm)
        {
            base.initialize(elm);
            layers = main.layers as EXLayerManager;
            // If layers.endtrans is already set, as on restore, the event counts as finished from
            // the start.
            endFlag = layers.endtrans;//復帰時
            param = elm;
            // A nosync tag without nostop can be skipped by the next-text trigger, unless a
            // trigger is already set.
            if (param.ContainsKey("nosync") && !param.ContainsKey("nostop"))
            {
                if (string.IsNullOrEmpty(skipTrigger))
                {
                    skipTrigger = "SYS-NEXTTEXT";
                }
            }

        }

        public override void start()
        {
            type.Add("EXTrans");
            // redraw stays false when the attribute is absent. A value that is not a valid bool,
            // such as "yes", counts as true.
            if (param.ContainsKey("redraw"))
            {
                if (!bool.TryParse(param["redraw"], out redraw))
                {
                    redraw = true;
                }
            }
            // Every layer gathered by EXBeginTrans (or by restore) is flagged for the copy pass.
            foreach (GraphicLayer l in layers.sublayer.tempMainLayer)
            {
                l.trans = true;
            }
            cLayer = layers.sublayer.copyLayer;
            cLayer.startCopyCamera();
            main.layers.endtrans = true;
            TransitionInfo tInfo = EXLayerManager.GetTrans(param);
            if (tInfo != null)
            {
                limitTime = tInfo.time;
                cLayer.vague = tInfo.vague;
                // A synced transition holds the script until it ends, and it can be skipped by a
                // click only if canskip is set. An unsynced one without nostop can be skipped by
                // the next-text trigger.
                if (tInfo.sync)
                {
                    main.eventManager.addWaitEvent(this);
                    if (tInfo.canskip)
                    {
                        skipTrigger = "SYS-CLICK";
                    }
                }
                else if (!param.ContainsKey("nostop") && skipTrigger == string.Empty)
                {
                    skipTrigger = "SYS-NEXTTEXT";
                }
                if (tInfo.rule != string.Empty)
                {
                    rule = true;
                    cLayer.loadRuleTexture(tInfo.rule);
                }
            }
            else
            {
                // Without a TransitionInfo the tag's own attributes apply. time defaults to 500,
                // vague is parsed with the invariant culture, and the script waits unless nosync
                // is given.
                param.setFloatValue("time", out limitTime, 500);
                if (param.ContainsKey("vague"))
                {
                    cLayer.vague = float.Parse(param["vague"], CultureInfo.InvariantCulture);
                }
                if (param.ContainsKey("rule"))
                {
                    rule = true;
                    cLayer.loadRuleTexture(param["rule"]);
                }
                if (!param.ContainsKey("nosync"))
                {
                    main.eventManager.addWaitEvent(this);
                    if (param.ContainsKey("canskip"))
                    {
                        bool canskip = false;
                        param.setBoolValue("canskip", out canskip);
                        if (canskip)
                        {
                            skipTrigger = "SYS-CLICK";
                        }
                    }
                }
            }
            layers.sublayer.indexChange();
            // Colour clearing is set only for the transition; end sets it back to depth.
            main.sound.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.Color;


        }

        public override void update(float tick)
        {
            timer += tick;
            // Without redraw, the copy layer's main target texture is set to null on every update.
            if (!redraw)
            {
                cLayer.main.targetTexture = null;
            }
            // Progress is elapsed time over limitTime. For example, timer 250 with limitTime 500
            // gives 0.5.
            cLayer.trans = timer / limitTime;
        }

        public override void getResouseList(List<string> rl, TAGData elm)
        {
            if (elm.ContainsKey("rule"))
            {
                rl.Add(elm["rule"]);
            }
            //EX 即時実行用の仕様
            TransitionInfo tInfo = EXLayerManager.GetTrans(elm);
            // Both the rule attribute and a rule from GetTrans are listed, so either source can be
            // preloaded.
            if (tInfo != null)
            {
                rl.Add(tInfo.rule);
            }
        }

        /// <summary>
        /// Commits the batch. The stage, each character and each image go through the same three
        /// cases. With both layers, a visible back is copied onto the fore layer (SHOW); otherwise
        /// the fore layer is deleted (HIDE). With only a back layer, a visible back gets a new fore
        /// layer from craetLayer(false) and is copied into it. With no back layer, any fore layer
        /// is deleted and the object becomes HIDE. In every case the back layer is removed.
        /// </summary>
        public override void end()
        {
            main.sound.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
            layers.begintrans = false;
            layers.endtrans = false;
            //適用して
            //背景
            if (layers.stage.fore != null && layers.stage.back != null)
            {
                if (layers.stage.back.visible)
                {
                    layers.stage.STATE = EXObject.EVENTMODE.SHOW;
                    layers.stage.fore.copyLayer(layers.stage.back);
                }
                else
                {
                    layers.stage.STATE = EXObject.EVENTMODE.HIDE;
                    layers.stage.deleteForeLayer();

                }
                layers.stage.deleteBackLayer();
            }
            else if (layers.stage.fore == null && layers.stage.back != null)
            {
                if (layers.stage.back.visible)
                {
                    layers.stage.STATE = EXObject.EVENTMODE.SHOW;
                    layers.stage.craetLayer(false).copyLayer(layers.stage.back);
                    layers.stage.deleteBackLayer();
                }
                else
                {
                    layers.stage.STATE = EXObject.EVENTMODE.HIDE;
                    layers.stage.deleteBackLayer();
                }
            }
            else
            {
                // An object whose back layer was deleted during the batch, as by a char tag with
                // hide, reaches this branch and loses its fore layer.
                if (layers.stage.fore != null && layers.stage.back == null)
                {
                    layers.stage.deleteForeLayer();
                }
                layers.stage.STATE = EXObject.EVENTMODE.HIDE;
            }
            //キャラ
            foreach (KeyValuePair<string, EXCharacter> obj in layers.chara)
            {
                if (obj.Value.fore != null && obj.Value.back != null)
                {
                    if (obj.Value.back.visible)
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.SHOW;
                        obj.Value.fore.copyLayer(obj.Value.back);
                    }
                    else
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.HIDE;
                        obj.Value.deleteForeLayer();
                    }
                    obj.Value.deleteBackLayer();

                }
                else if (obj.Value.fore == null && obj.Value.back != null)
                {
                    if (obj.Value.back.visible)
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.SHOW;
                        obj.Value.craetLayer(false).copyLayer(obj.Value.back);
                        obj.Value.deleteBackLayer();
                    }
                    else
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.HIDE;
                        obj.Value.deleteBackLayer();
                    }
                }
                else
                {
                    if (obj.Value.fore != null && obj.Value.back == null)
                    {
                        obj.Value.deleteForeLayer();
                    }
                    obj.Value.STATE = EXObject.EVENTMODE.HIDE;
                }

            }//画像
            foreach (KeyValuePair<string, EXImage> obj in layers.image)
            {
                if (obj.Value.fore != null && obj.Value.back != null)
                {
                    if (obj.Value.back.visible)
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.SHOW;
                        obj.Value.fore.copyLayer(obj.Value.back);
                    }
                    else
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.HIDE;
                        obj.Value.deleteForeLayer();
                    }
                    obj.Value.deleteBackLayer();

                }
                else if (obj.Value.fore == null && obj.Value.back != null)
                {
                    if (obj.Value.back.visible)
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.SHOW;
                        obj.Value.craetLayer(false).copyLayer(obj.Value.back);
                        obj.Value.deleteBackLayer();
                    }
                    else
                    {
                        obj.Value.STATE = EXObject.EVENTMODE.HIDE;
                        obj.Value.deleteBackLayer();
                    }
                }
                else
                {
                    if (obj.Value.fore != null && obj.Value.back == null)
                    {
                        obj.Value.deleteForeLayer();
                    }
                    obj.Value.STATE = EXObject.EVENTMODE.HIDE;
                }

            }
            cLayer.endCopyCamera();
            layers.indexChange();
        }


        public override bool endCheck(float tick)
        {
            // The check adds the coming tick before update does, so the event ends on the frame
            // that would pass limitTime. For example, limitTime 500, timer 480 and tick 30 give
            // 510, which ends it.
            return tick + timer > limitTime;
        }

        public override void store(List<string> rl, StoreData dic)
        {
            standardStore(rl, dic);
            dic["param"] = LitJson.JsonMapper.ToJson(param);
            // Rule files from both sources are listed as resources for restore.
            if (param.ContainsKey("rule"))
            {
                rl.Add(param["rule"]);
            }
            //EX 即時実行用の仕様
            TransitionInfo tInfo = EXLayerManager.GetTrans(param);
            if (tInfo != null)
            {
                rl.Add(tInfo.rule);
            }

            // Only a running transition saves its redraw setting and the name of the loaded rule
            // texture.
            if (active)
            {
                dic["redraw"] = redraw;
                if (rule)
                {
                    dic["rule"] = cLayer.ruleTex.name;
                }
            }
        }

        public override void restore(StoreData dic)
        {
            standardRestore(dic);
            layers = main.layers as EXLayerManager;
            param = ANUtility.getJsonTAGData(dic.getString("param"));
            // A running transition resumes here. Colour clearing and the copy camera restart, and
            // the rule texture is reloaded by name. tempMainLayer is refilled in the same order as
            // in EXBeginTrans.start: the stage first, then levels 0 to 4, each sorted by index.
            if (active)
            {
                main.sound.gameObject.GetComponent<Camera>().clearFlags = CameraClearFlags.Color;
                redraw = dic.getBool("redraw");
                cLayer = layers.sublayer.copyLayer;
                cLayer.startCopyCamera();
                if (dic.ContainsKey("rule"))
                {
                    rule = true;
                    cLayer.loadRuleTexture(dic.getString("rule"));
                }
                else
                {
                    rule = false;
                }
                if (layers.stage.back != null)
                    (main.subLayers as SubLayerManager).tempMainLayer.Add(layers.stage.back);
                //キャラ
                List<GraphicLayer> bl = new List<GraphicLayer>();
                for (int l = 0; l < 5; l++)
                {
                    foreach (KeyValuePair<string, EXCharacter> obj in layers.chara)
                    {
                        if (obj.Value.level == l && obj.Value.back != null)
                        {
                            bl.Add(obj.Value.back);
                        }
                    }
                    //画像
                    foreach (KeyValuePair<string, EXImage> obj in layers.image)
                    {
                        if (obj.Value.level == l && obj.Value.back != null)
                        {
                            bl.Add(obj.Value.back);
                        }
                    }
                    bl.Sort(delegate(GraphicLayer x, GraphicLayer y)
                            {
                                return x.index - y.index;
                            });
                    foreach (GraphicLayer l2 in bl)
                    {
                        (main.subLayers as SubLayerManager).tempMainLayer.Add(l2);
                    }
                    bl.Clear();
                }
                (main.subLayers as SubLayerManager).indexChange();
            }
        }
    }
}
