/*
 * Runs timed property animations on an EXLayer. An ActionSequense keeps a list of steps, each
 * mapping a property name to one LayerAction; addAction fills the last step and next opens a new
 * one. doAction takes the time since the sequence started, begins each step's actions from the
 * layer's current values, and moves on only when every action in the step reports done. stopAction
 * jumps each remaining step to its end value. LayerAction subclasses compute values from string
 * parameters, with the start value put in place of "@".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using LitJson;

namespace ANovel.EX
{
    /// <summary>
    /// レイヤーのアクションの並び、ステップごとにプロパティ名とアクションを持つ
    /// ステップは順に実行し、ステップのアクションが全部終わると次へ進む。時間はミリ秒
    /// </summary>
    public class ActionSequense
    {
        /// <summary>
        /// The constructor adds a first step, so the list is never empty and addAction always has a
        /// last step to write to.
        /// </summary>
        List<Dictionary<string, LayerAction>> steps = new List<Dictionary<string, LayerAction>>();
        /// <summary>
        /// Index of the running step; it equals steps.Count once every step has finished.
        /// </summary>
        int current;
        /// <summary>
        /// Sequence time at which the current step began, which is the sum of the lengths of the
        /// finished steps.
        /// </summary>
        float stepStart;
        /// <summary>
        /// Whether begin has been called for the current step's actions.
        /// </summary>
        bool started;

        public ActionSequense()
        {
            steps.Add(new Dictionary<string, LayerAction>());
        }

        public void addAction(EXLayer target, string prop, Type actionType, Dictionary<string, object> param)
        {
            LayerAction action = Activator.CreateInstance(actionType) as LayerAction;
            action.prop = prop;
            foreach (KeyValuePair<string, object> kvp in param)
            {
                // Nulls and nested dictionaries are skipped; other values become invariant-culture
                // strings, so 0.5 is stored as "0.5" in any locale.
                if (kvp.Value != null && !(kvp.Value is Dictionary<string, object>))
                {
                    action.param[kvp.Key] = Convert.ToString(kvp.Value, CultureInfo.InvariantCulture);
                }
            }
            // A second action on the same property in one step replaces the first.
            steps[steps.Count - 1][prop] = action;
        }

        public void delAction(EXLayer target, string prop)
        {
            steps[steps.Count - 1].Remove(prop);
        }

        //データで書かれた移動、辞書の値はプロパティごとのパラメータ、それ以外は全部に共通
        public void addActions(EXLayer target, Dictionary<string, object> param)
        {
            foreach (KeyValuePair<string, object> kvp in param)
            {
                Dictionary<string, object> p = kvp.Value as Dictionary<string, object>;
                if (p == null)
                {
                    continue;
                }
                Dictionary<string, object> a = new Dictionary<string, object>(p);
                // Shared values overwrite a property's own key of the same name;
                // {left:{value:100}, time:500} yields a MoveAction on left with value 100 and time
                // 500.
                foreach (KeyValuePair<string, object> common in param)
                {
                    if (!(common.Value is Dictionary<string, object>))
                    {
                        a[common.Key] = common.Value;
                    }
                }
                addAction(target, kvp.Key, typeof(MoveAction), a);
            }
        }

        public void next()
        {
            steps.Add(new Dictionary<string, LayerAction>());
        }

        //timerの時点まで進める、全部終わったらtrue
        public bool doAction(EXLayer layer, float timer, bool skip)
        {
            // Loops so that several short steps can finish within one call.
            while (current < steps.Count)
            {
                if (!started)
                {
                    foreach (LayerAction a in steps[current].Values)
                    {
                        // Start values are read when a step begins, so each step continues from
                        // where the previous step left the layer.
                        a.begin(layer);
                    }
                    started = true;
                }
                bool done = true;
                float length = 0;
                foreach (LayerAction a in steps[current].Values)
                {
                    // Actions receive time relative to the step start, and the step is done only
                    // if all of them are.
                    done &= a.apply(layer, timer - stepStart);
                    length = Mathf.Max(length, a.length);
                }
                if (!done)
                {
                    return false;
                }
                // Steps of 300 and 500 ms begin at 0 and 300, and a third begins at 800, however
                // late the call that finished them came.
                stepStart += length;
                current++;
                started = false;
            }
            // An empty step has length 0 and is passed at once.
            return true;
        }

        //残りのステップを最後の値にする
        public void stopAction(EXLayer layer)
        {
            for (; current < steps.Count; current++)
            {
                // Actions that have not begun are begun first, so finish has start values, which
                // the base finish returns to.
                if (!started)
                {
                    foreach (LayerAction a in steps[current].Values)
                    {
                        a.begin(layer);
                    }
                }
                foreach (LayerAction a in steps[current].Values)
                {
                    a.finish(layer);
                }
                started = false;
            }
        }

        public string store()
        {
            List<string> ls = new List<string>();
            ls.Add(current.ToString());
            // The "R" format writes the float so it parses back to the same value.
            ls.Add(stepStart.ToString("R"));
            ls.Add(started.ToString());
            // Start values are stored only for a step that has begun; other steps read the layer
            // again when they begin.
            if (started)
            {
                foreach (LayerAction a in steps[current].Values)
                {
                    // Values follow the step dictionary's order, and restore reads them back in
                    // that order, so the rebuilt sequence must add its actions the same way.
                    ls.Add(a.start.ToString("R"));
                    ls.Add(a.start2.ToString("R"));
                }
            }
            return JsonMapper.ToJson(ls);
        }

        //同じパラメータで作り直したものに、進み具合と開始時の値を戻す
        public void restore(List<string> data)
        {
            current = int.Parse(data[0]);
            stepStart = float.Parse(data[1]);
            started = bool.Parse(data[2]);
            int i = 3;
            if (started)
            {
                foreach (LayerAction a in steps[current].Values)
                {
                    // setBase also re-evaluates every parameter against the restored start value.
                    a.setBase(float.Parse(data[i]), float.Parse(data[i + 1]));
                    i += 2;
                }
            }
        }

        //camerax,camerayは画面全体(Layers)の位置
        static RectTransform camera
        {
            // The camera properties move the whole Layers root; cameray is the negated anchored y,
            // so a larger value places the root lower.
            get { return ANovelController.main.layers.transform as RectTransform; }
        }

        public static float getValue(EXLayer layer, string prop)
        {
            switch (prop)
            {
                case "opacity":
                    return layer.image.opacity;
                case "visible":
                    return layer.visible ? 1 : 0;
                case "camerax":
                    return camera.anchoredPosition.x;
                case "cameray":
                    return -camera.anchoredPosition.y;
            }
            // Any other name is read through ANUtility.getProperty and cast to float.
            return (float)ANUtility.getProperty(layer, prop);
        }

        public static void setValue(EXLayer layer, string prop, float value)
        {
            switch (prop)
            {
                case "opacity":
                    layer.image.opacity = value;
                    return;
                case "visible":
                    // visible becomes true at 0.5 or more, so numeric actions can toggle it, and
                    // the 0 and 1 from getValue read back unchanged.
                    layer.visible = value >= 0.5f;
                    return;
                case "camerax":
                    camera.anchoredPosition = new Vector2(value, camera.anchoredPosition.y);
                    return;
                case "cameray":
                    camera.anchoredPosition = new Vector2(camera.anchoredPosition.x, -value);
                    return;
            }
            ANUtility.setProperty(layer, prop, value);
            // After a zoom change, the displayed size is recomputed from the native size of the
            // main texture, or of the fade texture when there is no main texture.
            if (prop == "zoomx" || prop == "zoomy")
            {
                //ズームを表示サイズに反映
                ANImagerParam param;
                if (!ANUtility.texNull(layer.image.mainTex))
                {
                    param = layer.image.mainParam;
                    param.setNaitiveSize();
                    layer.mainTexSizeToLayerSize();
                }
                else
                {
                    param = layer.image.fadeParam;
                    param.setNaitiveSize();
                    layer.fadeTexSizeToLayerSize();
                }
                // For example, zoomx 150 on a texture 200 wide gives a width of 300.
                Vector2 size = new Vector2(layer.zoomx / 100 * param.width, layer.zoomy / 100 * param.height);
                layer.changeScale(size.x, size.y);
                param.setImageSize(size);
            }
        }
    }

    /// <summary>
    /// プロパティ一つのアクション、値は"@"(開始時の値)を含む式
    /// delay後に始まり、starttimeから数えてtimeで終わる。周期的なものはtimeが無ければ終わらない
    /// </summary>
    public abstract class LayerAction
    {
        public string prop;
        public Dictionary<string, string> param = new Dictionary<string, string>();
        public float start;
        public float start2;
        protected bool periodic;
        protected float value, time, delay, accel, vibration, cycle, offset, starttime;

        public float length
        {
            // Example: delay 100, time 500 and starttime 200 give 400 ms; a periodic action
            // without time never ends.
            get { return periodic && !param.ContainsKey("time") ? float.MaxValue : Mathf.Max(0, delay + time - starttime); }
        }

        public void begin(EXLayer layer)
        {
            // start2 records the layer's top, which ParabolaMoveAction uses.
            setBase(ActionSequense.getValue(layer, prop), layer.top);
        }

        public virtual void setBase(float start, float start2)
        {
            this.start = start;
            this.start2 = start2;
            // Each parameter is evaluated once here; value defaults to the start value, so a move
            // without value leaves the property where it is.
            value = get("value", start);
            time = get("time", 0);
            delay = get("delay", 0);
            accel = get("accel", 0);
            vibration = get("vibration", 0);
            cycle = get("cycle", 0);
            offset = get("offset", 0);
            starttime = get("starttime", 0);
        }

        protected float get(string key, float init)
        {
            string v;
            if (!param.TryGetValue(key, out v) || v == string.Empty)
            {
                return init;
            }
            // With start 120, "@+30" becomes "(120)+30" and evaluates to 150; the parentheses keep
            // a negative start intact, and up to four decimals are kept.
            return ANUtility.Calculator(v.Replace("@", "(" + start.ToString("0.####", CultureInfo.InvariantCulture) + ")"));
        }

        //tはステップの開始からの時間、終わったらtrue
        public bool apply(EXLayer layer, float t)
        {
            // Before delay has passed, the property is untouched and the action is not done.
            if (t < delay)
            {
                return false;
            }
            // starttime skips the first part of the motion: with delay 100 and starttime 200, step
            // time 150 maps to 250.
            t = t - delay + starttime;
            // Any action except a periodic one without time ends once t reaches time.
            if (length != float.MaxValue && t >= time)
            {
                finish(layer);
                return true;
            }
            calc(layer, t);
            return false;
        }

        protected abstract void calc(EXLayer layer, float t);

        //最後の値、揺れるものは元の値に戻る
        public virtual void finish(EXLayer layer)
        {
            // The base finish returns to the start value, which is where periodic shakes end.
            ActionSequense.setValue(layer, prop, start);
        }

        //accel 正で加速、負で減速
        protected float ease(float p)
        {
            // accel 1 gives p², which starts slow; accel -1 gives 1-(1-p)², which starts fast.
            if (accel > 0)
            {
                return Mathf.Pow(p, 1 + accel);
            }
            if (accel < 0)
            {
                return 1 - Mathf.Pow(1 - p, 1 - accel);
            }
            return p;
        }
    }

    //valueへ移動
    public class MoveAction : LayerAction
    {
        protected override void calc(EXLayer layer, float t)
        {
            // Reached only while t is below time, so a time of 0 goes straight to finish.
            ActionSequense.setValue(layer, prop, start + (value - start) * ease(t / time));
        }

        public override void finish(EXLayer layer)
        {
            // Ends exactly on value, whatever the easing.
            ActionSequense.setValue(layer, prop, value);
        }
    }

    //leftをxへ動かしながら、topを放物線で動かす。toptime(省略時time/2)でyだけずれた頂点
    public class ParabolaMoveAction : LayerAction
    {
        float x, y, toptime;

        public override void setBase(float start, float start2)
        {
            base.setBase(start, start2);
            x = get("x", start);
            y = get("y", 0);
            // The apex defaults to the middle of the motion.
            toptime = get("toptime", time / 2);
        }

        protected override void calc(EXLayer layer, float t)
        {
            // d runs from -1 at t 0 through 0 at toptime to 1 at twice toptime, so top equals
            // start2+y at the apex and start2 at both ends.
            float d = toptime > 0 ? (t - toptime) / toptime : 1;
            ActionSequense.setValue(layer, prop, start + (x - start) * t / time);
            layer.top = start2 + y * (1 - d * d);
        }

        public override void finish(EXLayer layer)
        {
            // Sets top to the curve's position at time, then places prop exactly on x.
            calc(layer, time);
            ActionSequense.setValue(layer, prop, x);
        }
    }

    //±vibrationでランダムに揺れる
    public class RandomAction : LayerAction
    {
        public RandomAction()
        {
            periodic = true;
        }

        protected override void calc(EXLayer layer, float t)
        {
            // Each call picks a new value between start+offset-vibration and
            // start+offset+vibration.
            ActionSequense.setValue(layer, prop, start + offset + (UnityEngine.Random.value * 2 - 1) * vibration);
        }
    }

    //振幅vibration、周期cycleのサイン波
    public class SinAction : LayerAction
    {
        public SinAction()
        {
            periodic = true;
        }

        protected override void calc(EXLayer layer, float t)
        {
            // With cycle 1000 and vibration 10, the value peaks at +10 at 250 ms and is back at
            // start+offset at 500 ms.
            float phase = cycle > 0 ? t / cycle : 0;
            ActionSequense.setValue(layer, prop, start + offset + vibration * Mathf.Sin(phase * 2 * Mathf.PI));
        }
    }

    //distanceだけ上から、加速して元の位置へ落ちる
    public class FallAction : LayerAction
    {
        protected override void calc(EXLayer layer, float t)
        {
            float p = t / time;
            // At t 0 the value is start-distance, and it accelerates back to start at time;
            // distance is read from param on every call.
            ActionSequense.setValue(layer, prop, start - get("distance", 0) * (1 - p * p));
        }
    }

    //ontimeで0から1へ、offtimeで1から0へ戻る三角波にvibrationを掛ける
    public class TriangleAction : LayerAction
    {
        protected float on, off;

        public TriangleAction()
        {
            periodic = true;
        }

        public override void setBase(float start, float start2)
        {
            base.setBase(start, start2);
            // The period is cycle when set, and otherwise ontime+offtime.
            float period = cycle > 0 ? cycle : get("ontime", 0) + get("offtime", 0);
            // cycle 1000 with offtime 300 gives on 700 and off 300; with only cycle set, on and
            // off are both 500.
            on = param.ContainsKey("ontime") ? get("ontime", 0) : param.ContainsKey("offtime") ? period - get("offtime", 0) : period / 2;
            off = param.ContainsKey("offtime") ? get("offtime", 0) : period - on;
        }

        //周期の中の位置
        protected float phase(float t)
        {
            // A total period of zero keeps the phase at 0.
            return on + off > 0 ? t % (on + off) : 0;
        }

        protected override void calc(EXLayer layer, float t)
        {
            float ph = phase(t);
            // Rises from 0 to 1 over on, then falls back over off; with off 0 it drops straight to
            // 0 after the rise.
            float f = ph < on ? ph / on : off > 0 ? 1 - (ph - on) / off : 0;
            ActionSequense.setValue(layer, prop, start + offset + vibration * f);
        }
    }

    //ontimeの間offset+vibration、offtimeの間offset-vibration(visibleの点滅)
    public class SquareAction : TriangleAction
    {
        protected override void calc(EXLayer layer, float t)
        {
            // Ignores start and alternates between offset+vibration and offset-vibration; offset 0
            // and vibration 1 on visible give 1 and -1, shown and hidden.
            ActionSequense.setValue(layer, prop, offset + vibration * (phase(t) < on ? 1 : -1));
        }
    }
}
