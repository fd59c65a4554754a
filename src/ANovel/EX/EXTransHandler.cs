using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
    //TODO(EX): skeleton
    public static class EXTransParser
    {
        public static TransitionInfo GetTransitionInfo(TAGData elm)
        {
            return EXLayerManager.GetTrans(elm);
        }

        public static void UpdateTransitionInfo(TransitionInfo info, TAGData elm)
        {
        }
    }

    public abstract class TransHandler
    {
        public EXObject target;
        public TransitionInfo info;

        public TransHandler(EXObject target, TransitionInfo info)
        {
            this.target = target;
            this.info = info;
        }

        public abstract bool doTrans(EXObject target, float timer);

        public abstract void setResult(EXObject target);
    }

    public class ShowTrans : TransHandler
    {
        public ShowTrans(EXObject target, TransitionInfo info) : base(target, info) { }
        public override bool doTrans(EXObject target, float timer) { return true; }
        public override void setResult(EXObject target) { }
    }

    public class HideTrans : TransHandler
    {
        public HideTrans(EXObject target, TransitionInfo info) : base(target, info) { }
        public override bool doTrans(EXObject target, float timer) { return true; }
        public override void setResult(EXObject target) { }
    }

    public class ChangeTrans : TransHandler
    {
        public ChangeTrans(EXObject target, TransitionInfo info) : base(target, info) { }
        public override bool doTrans(EXObject target, float timer) { return true; }
        public override void setResult(EXObject target) { }
    }

    public class OnlayChangeTrans : TransHandler
    {
        public OnlayChangeTrans(EXObject target, TransitionInfo info) : base(target, info) { }
        public override bool doTrans(EXObject target, float timer) { return true; }
        public override void setResult(EXObject target) { }
    }

    public class ChangeStageTrans : TransHandler
    {
        public ChangeStageTrans(EXObject target, TransitionInfo info) : base(target, info) { }
        public override bool doTrans(EXObject target, float timer) { return true; }
        public override void setResult(EXObject target) { }
    }
}
