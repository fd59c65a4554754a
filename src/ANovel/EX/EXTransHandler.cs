/*
 * Runs transitions that show, hide, change, change only the image, or change the stage of an
 * EXObject. EXTransParser fetches a TransitionInfo and lets tag attributes overwrite its method,
 * rule, time and vague. Each TransHandler subclass prepares the target's fore and back layers and
 * STATE in its constructor. The caller then feeds elapsed time to doTrans, which drives the image
 * trans values, and setResult finalizes the layers. ChangeTrans and ChangeStageTrans both touch
 * target.back, so a back layer must exist before they are built.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
    public static class EXTransParser
    {
        public static TransitionInfo GetTransitionInfo(TAGData elm)
        {
            return EXLayerManager.GetTrans(elm);
        }

        //タグの属性でトランジション情報を上書き
        public static void UpdateTransitionInfo(TransitionInfo info, TAGData elm)
        {
            // With no info there is nothing to overwrite, so the call does nothing.
            if (info == null)
            {
                return;
            }
            // The ref fields are written in place, so the caller's info object itself changes.
            elm.setString("method", ref info.method);
            elm.setString("rule", ref info.rule);
            elm.setInt("time", ref info.time);
            elm.setInt("vague", ref info.vague);
        }
    }

    /// <summary>
    /// オブジェクトのトランジション、timerはミリ秒
    /// 実行中はtarget.STATEを変え、setResultでSHOWかHIDEにする
    /// ロード時はtarget,info,timerだけで作り直せるように、コンストラクタの準備は何度やっても同じ結果にする
    /// </summary>
    public abstract class TransHandler
    {
        public EXObject target;
        public TransitionInfo info;

        public TransHandler(EXObject target, TransitionInfo info)
        {
            this.target = target;
            this.info = info;
        }

        public virtual bool doTrans(EXObject target, float timer)
        {
            // Progress is timer divided by info.time, clamped to 0..1; a time of 0 or less jumps
            // straight to 1. For example, time 500 and timer 250 give 0.5. The result is true once
            // timer reaches info.time.
            setTrans(target, info.time > 0 ? Mathf.Clamp01(timer / info.time) : 1);
            return timer >= info.time;
        }

        //0から1へ進める
        protected abstract void setTrans(EXObject target, float t);

        public abstract void setResult(EXObject target);

        //トランジション中にしてルール画像を設定
        protected void setRule(GraphicLayer layer)
        {
            // The trans flag is set even without a rule. The rule texture and _Vague are applied
            // only when a rule name is given.
            layer.trans = true;
            if (!string.IsNullOrEmpty(info.rule))
            {
                layer.loadRuleTexture(info.rule);
                layer.image.mat.SetFloat("_Vague", info.vague);
            }
        }

        protected static void endTrans(GraphicLayer layer)
        {
            // Undoes setRule and resets the blend: the flag goes off, trans goes back to 0 and the
            // rule texture is dropped.
            layer.trans = false;
            layer.image.trans = 0;
            layer.image.ruleClear();
        }

        //backの結果をforeに移してbackを消す
        protected static void commit(EXObject target)
        {
            // Must copy before deleting, since back is the source.
            target.fore.copyLayer(target.back);
            target.deleteBackLayer();
        }

        //フェードをメインへ、不透明度はメインのまま
        protected static void fadeToMain(GraphicLayer layer)
        {
            // Opacity is saved and put back, so moving fade to main leaves the visible opacity
            // unchanged.
            float opacity = layer.image.opacity;
            layer.image.fadeToMain();
            layer.image.opacity = opacity;
        }
    }

    //表示：foreのメインをフェードに移して、空から現れる
    public class ShowTrans : TransHandler
    {
        public ShowTrans(EXObject target, TransitionInfo info)
            : base(target, info)
        {
            target.STATE = EXObject.EVENTMODE.SHOWTRANS;
            // Only when no fade texture is loaded. An already loaded fade texture is used as the
            // image that appears, and main is kept.
            if (ANUtility.texNull(target.fore.image.fadeTex))
            {
                target.fore.image.backCopy();
                target.fore.image.mainClear();
            }
            setRule(target.fore);
        }

        protected override void setTrans(EXObject target, float t)
        {
            // fore's trans rises from 0 to 1.
            target.fore.image.trans = t;
        }

        public override void setResult(EXObject target)
        {
            fadeToMain(target.fore);
            endTrans(target.fore);
            target.STATE = EXObject.EVENTMODE.SHOW;
        }
    }

    //消去：foreを空へ
    public class HideTrans : TransHandler
    {
        public HideTrans(EXObject target, TransitionInfo info)
            : base(target, info)
        {
            target.STATE = EXObject.EVENTMODE.HIDETRANS;
            // Clearing the fade makes the blend target empty, so a rising trans fades fore out.
            target.fore.image.fadeClear();
            setRule(target.fore);
        }

        protected override void setTrans(EXObject target, float t)
        {
            target.fore.image.trans = t;
        }

        public override void setResult(EXObject target)
        {
            // Both layers go at the end; back only if present.
            target.deleteForeLayer();
            if (target.back != null)
            {
                target.deleteBackLayer();
            }
            target.STATE = EXObject.EVENTMODE.HIDE;
        }
    }

    //変更：foreは空へ、backはフェードの新しい画像へ、終わったらbackをforeにコピー
    public class ChangeTrans : TransHandler
    {
        public ChangeTrans(EXObject target, TransitionInfo info)
            : base(target, info)
        {
            target.STATE = EXObject.EVENTMODE.CHANGE;
            // fore fades toward an empty fade while back fades toward its fade image, both driven
            // by the same t.
            target.fore.image.fadeClear();
            setRule(target.fore);
            setRule(target.back);
        }

        protected override void setTrans(EXObject target, float t)
        {
            target.fore.image.trans = t;
            target.back.image.trans = t;
        }

        public override void setResult(EXObject target)
        {
            // back's fade becomes its main before commit copies back into fore, so fore ends with
            // the new image as main.
            fadeToMain(target.back);
            endTrans(target.back);
            commit(target);
            target.STATE = EXObject.EVENTMODE.SHOW;
        }
    }

    //画像だけの変更：foreのフェードに古い画像、メインに新しい画像があるので、フェードからメインへ
    public class OnlayChangeTrans : TransHandler
    {
        public OnlayChangeTrans(EXObject target, TransitionInfo info)
            : base(target, info)
        {
            target.STATE = EXObject.EVENTMODE.ONLAYCHANGE;
            // Starting at 1 shows the old image held in fade; setTrans then lowers trans to reveal
            // main. For example, t 0.25 gives trans 0.75.
            target.fore.image.trans = 1;
            setRule(target.fore);
        }

        protected override void setTrans(EXObject target, float t)
        {
            target.fore.image.trans = 1 - t;
        }

        public override void setResult(EXObject target)
        {
            // The fade is cleared because the old image is no longer shown.
            target.fore.image.fadeClear();
            endTrans(target.fore);
            target.STATE = EXObject.EVENTMODE.SHOW;
        }
    }

    //ステージの変更：backのメインに新しいステージがあるので、上のforeを空へ
    public class ChangeStageTrans : TransHandler
    {
        public ChangeStageTrans(EXObject target, TransitionInfo info)
            : base(target, info)
        {
            target.STATE = EXObject.EVENTMODE.CHANGE;
            target.fore.image.fadeClear();
            setRule(target.fore);
            // back gets only the trans flag, with no rule; only fore's trans is animated.
            target.back.trans = true;
        }

        protected override void setTrans(EXObject target, float t)
        {
            target.fore.image.trans = t;
        }

        public override void setResult(EXObject target)
        {
            // commit copies back over fore and deletes back before endTrans resets fore's
            // transition state.
            commit(target);
            endTrans(target.fore);
            target.STATE = EXObject.EVENTMODE.SHOW;
        }
    }
}
