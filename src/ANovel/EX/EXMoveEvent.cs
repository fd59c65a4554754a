/*
 * Runs the wmove tag, which animates an EX object's layer through a list of points. Each point
 * gives left, top, opacity, horizontal zoom, vertical zoom and rotation. The first three values go
 * into MoveEvent's path and are moved by its normalMove or splineMove. The last three are kept in
 * path2 and applied by setEXParam after each move. The event picks the fore or back layer from the
 * object's EVENTMODE at start, follows the object across transitions in update, and ends if the
 * object is hidden. At the end the layer snaps to the last point and is passed to
 * EXLayerManager.setActionResult.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace ANovel.EX
{
    public class EXMoveEvent : MoveEvent
    {
        new public static string addTagName = "wmove";

        TAGData param;

        EXLayerManager layers;
        public EXObject target;

        /// <summary>
        /// The object's mode as last seen; update compares it with target.STATE to notice
        /// transitions.
        /// </summary>
        public EXObject.EVENTMODE STATE;

        /// <summary>
        /// Holds zoomx, zoomy and rotate triples, running parallel to path's left, top and opacity
        /// triples.
        /// </summary>
        public List<double> path2 = new List<double>();

        public override void initialize(TAGData elm)
        {
            setDefaultParam(elm);
            layers = main.layers as EXLayerManager;
            param = elm;
        }

        public override void start()
        {
            target = layers.GetObject(param);
            if (target == null)
            {
                endFlag = true;
                return;
            }
            STATE = target.STATE;
            // In CHANGE or ALLTRANS the pending back layer is animated; in ONLAYCHANGE, SHOW,
            // SHOWTRANS and HIDETRANS the fore layer is. Other modes assign no layer here, and a
            // null layer ends the event.
            switch (STATE)
            {
                case EXObject.EVENTMODE.CHANGE:
                case EXObject.EVENTMODE.ALLTRANS:
                    layer = target.back;
                    break;
                case EXObject.EVENTMODE.ONLAYCHANGE:
                    layer = target.fore;
                    break;
                case EXObject.EVENTMODE.HIDETRANS:
                case EXObject.EVENTMODE.SHOW:
                case EXObject.EVENTMODE.SHOWTRANS:
                    layer = target.fore;
                    break;
            }
            if (layer == null)
            {
                endFlag = true;
                return;
            }
            // An earlier move on the same layer is removed first, so each layer has at most one of
            // these moves. The type key uses the layer's string form.
            main.eventManager.removeEvent("MoveEvent" + layer, "type");
            type.Add("MoveEvent");
            type.Add("EXMoveEvent");
            type.Add("MoveEvent" + layer);
            setPathInfo();
            // time is the length of each segment and defaults to 500. delay is subtracted from the
            // timer, so a delay of 200 holds the start back by 200.
            param.setFloatValue("time", out limitTime, 500);
            float delay = 0;
            param.setFloatValue("delay", out delay, 0);
            timer -= delay;
            param.setFloatValue("accel", out accel, 0);
            param.setBool("spline", ref spline);
            if (spline)
            {
                moveFunc = new MoveFunc(splineMove);
                setSpline();
            }
            else
            {
                moveFunc = new MoveFunc(normalMove);
            }
        }

        public virtual void setPathInfo()
        {
            path.Add(layer.left);
            path.Add(layer.top);
            path.Add(layer.image.opacity);
            path2.Add((layer as EXLayer).zoomx);
            path2.Add((layer as EXLayer).zoomy);
            path2.Add(layer.rotate);
            // The path attribute is split on parentheses and commas, and every six tokens form one
            // point. "@" is replaced by the current value in the invariant culture. For example,
            // "(@+100,@,255,100,100,0)" with left 50 passes "50+100" to ANUtility.Calculator for
            // x.
            string[] ani = param["path"].Split(new char[] { '(', ',', ')' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < ani.Length; i += 6)
            {
                path.Add(ANUtility.Calculator(ani[i].Replace("@", layer.left.ToString(CultureInfo.InvariantCulture)),false));
                path.Add(ANUtility.Calculator(ani[i + 1].Replace("@", layer.top.ToString(CultureInfo.InvariantCulture)), false));
                path.Add(ANUtility.Calculator(ani[i + 2].Replace("@", layer.image.opacity.ToString(CultureInfo.InvariantCulture)), false));
                //EX
                path2.Add(ANUtility.Calculator(ani[i + 3].Replace("@", (layer as EXLayer).zoomx.ToString(CultureInfo.InvariantCulture)), false));
                path2.Add(ANUtility.Calculator(ani[i + 4].Replace("@", (layer as EXLayer).zoomy.ToString(CultureInfo.InvariantCulture)), false));
                path2.Add(ANUtility.Calculator(ani[i + 5].Replace("@", layer.rotate.ToString(CultureInfo.InvariantCulture)), false));
            }
        }

        public override void update(float tick)
        {
            // When the object's mode has changed since the last frame, the event reacts by its old
            // mode. After ALLTRANS, HIDE ends the move; SHOW moves it onto the new fore layer, or
            // ends it if it was already there. After CHANGE it follows the fore layer, or ends if
            // that layer did not change. After SHOW or SHOWTRANS it only takes the new mode. After
            // HIDE or HIDETRANS it ends.
            if (STATE != target.STATE)
            {
                switch (STATE)
                {
                    case EXObject.EVENTMODE.ALLTRANS:
                        STATE = target.STATE;
                        if (STATE == EXObject.EVENTMODE.HIDE)
                        {
                            layer = null;
                            endFlag = true;//初期レイヤーは非表示で
                            return;
                        }
                        if (STATE == EXObject.EVENTMODE.SHOW)
                        {
                            if (layer == target.fore)
                            {
                                endFlag = true;//前経過から戻ってきたときには終了。
                                layer = null;
                                return;
                            }
                            else
                            {
                                layer = target.fore;
                            }
                        }
                        break;
                    case EXObject.EVENTMODE.CHANGE:
                        if (target.fore != layer)
                        {
                            layer = target.fore;
                            STATE = target.STATE;
                        }
                        else
                        {
                            layer = null;
                            endFlag = true;
                            return;
                        }
                        break;
                    case EXObject.EVENTMODE.SHOW:
                    case EXObject.EVENTMODE.SHOWTRANS:
                        STATE = target.STATE;
                        break;
                    case EXObject.EVENTMODE.HIDE:
                    case EXObject.EVENTMODE.HIDETRANS:
                        layer = null;
                        endFlag = true;
                        return;
                }
            }
            base.update(tick);
        }

        public override void normalMove(float timer)
        {
            base.normalMove(timer);
            setEXParam(timer);
        }

        public override void splineMove(float timer)
        {
            base.splineMove(timer);
            setEXParam(timer);
        }

        public void setEXParam(float timer)
        {
            // pnt is the first path2 index of the current segment, and tim is the fraction through
            // that segment. For example, limitTime 500 and timer 1250 give segment 2, pnt 6 and
            // tim 0.5, which is halfway from path2[6..8] to path2[9..11].
            int pnt = (int)(timer / limitTime) * 3;
            float tim = timer % limitTime / limitTime;
            double fromZoomx = path2[pnt];
            double fromZoomy = path2[pnt + 1];
            double fromRotate = path2[pnt + 2];
            double toZoomx = path2[pnt + 3];
            double toZoomy = path2[pnt + 4];
            double toRotate = path2[pnt + 5];
            double zoomx = (toZoomx - fromZoomx) * tim + fromZoomx;
            double zoomy = (toZoomy - fromZoomy) * tim + fromZoomy;
            double rotate = (toRotate - fromRotate) * tim + fromRotate;
            ANImagerParam p;
            // Zoom is a percentage of the native size of the main texture, or of the fade texture
            // when there is no main texture. For example, zoom 150 on width 200 gives 300.
            if (!ANUtility.texNull(layer.image.mainTex))
            {
                p = layer.image.mainParam;
                p.setNaitiveSize();
                layer.mainTexSizeToLayerSize();
            }
            else
            {
                p = layer.image.fadeParam;
                p.setNaitiveSize();
                layer.fadeTexSizeToLayerSize();
            }

            Vector2 scale = new Vector2(((float)zoomx / 100) * p.width, ((float)zoomy / 100) * p.height);
            layer.changeScale(scale.x, scale.y);
            p.setImageSize(scale);
            layer.rotate = (float)rotate;
        }

        public override void end()
        {
            if (layer != null)
            {
                // The final point's triple starts at index pointCount × 3 in both path and path2.
                layer.left = (float)path[pointCount * 3];
                layer.top = (float)path[pointCount * 3 + 1];
                layer.image.opacity = (float)path[pointCount * 3 + 2];
                //EX
                float zoomx = (layer as EXLayer).zoomx = (float)path2[pointCount * 3];
                float zoomy = (layer as EXLayer).zoomy = (float)path2[pointCount * 3 + 1];
                ANImagerParam p;
                if (!ANUtility.texNull(layer.image.mainTex))
                {
                    p = layer.image.mainParam;
                    p.setNaitiveSize();
                    layer.mainTexSizeToLayerSize();
                }
                else
                {
                    p = layer.image.fadeParam;
                    p.setNaitiveSize();
                    layer.fadeTexSizeToLayerSize();
                }

                Vector2 scale = new Vector2(zoomx / 100 * p.width, zoomy / 100 * p.height);
                layer.changeScale(scale.x, scale.y);
                p.setImageSize(scale);
                layer.rotate = (float)path2[pointCount * 3 + 2];
                layers.setActionResult(layer as EXLayer);
            }
        }

        public override bool endCheck(float tick)
        {
            // The whole move lasts limitTime per segment. For example, 3 segments of 500 end once
            // the timer plus the coming tick passes 1500.
            return tick + timer > limitTime * (pointCount);
        }

        public override void store(List<string> rl, StoreData dic)
        {
            standardStore(rl, dic);
            dic["param"] = LitJson.JsonMapper.ToJson(param);
            // A running move saves its mode, whether it is on the fore layer, both point lists,
            // moveTimer and accel. Spline moves also save the zx and zy tables. This lets restore
            // resume without parsing the path again.
            if (active)
            {
                dic["STATE"] = STATE.ToString();
                dic["fore"] = (target.fore == layer);
                dic["path"] = LitJson.JsonMapper.ToJson(path);
                dic["path2"] = LitJson.JsonMapper.ToJson(path2);
                dic["moveTimer"] = (double)moveTimer;
                dic["accel"] = (double)accel;
                dic["spline"] = spline;
                if (spline)
                {
                    dic["zx"] = LitJson.JsonMapper.ToJson(zx);
                    dic["zy"] = LitJson.JsonMapper.ToJson(zy);
                }
            }
        }

        public override void restore(StoreData dic)
        {
            standardRestore(dic);
            layers = main.layers as EXLayerManager;
            param = ANUtility.getJsonTAGData(dic.getString("param"));
            if (active)
            {
                target = layers.GetObject(param);
                STATE = (EXObject.EVENTMODE)System.Enum.Parse(typeof(EXObject.EVENTMODE), dic.getString("STATE"));
                // The saved fore flag picks the layer again, from the object found through the
                // saved parameters.
                if (dic.getBool("fore"))
                {
                    layer = target.fore;
                }
                else
                {
                    layer = target.back;
                }
                path = LitJson.JsonMapper.ToObject<List<double>>(dic.getString("path"));
                path2 = LitJson.JsonMapper.ToObject<List<double>>(dic.getString("path2"));
                moveTimer = dic.getFloat("moveTimer");
                accel = dic.getFloat("accel");
                spline = dic.getBool("spline");
                if (spline)
                {					
                    moveFunc = new MoveFunc(splineMove);
                    zx = LitJson.JsonMapper.ToObject<Dictionary<string,double>>( dic.getString("zx"));
                    zy = LitJson.JsonMapper.ToObject<Dictionary<string,double>>( dic.getString("zy"));
                }
                else
                {
                    moveFunc = new MoveFunc(normalMove);
                }
            }
        }
    }
}
