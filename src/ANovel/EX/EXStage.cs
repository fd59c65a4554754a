using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace ANovel.EX
{
    //TODO(EX): skeleton
    public class EXStage : EXObject
    {
        public EnvinitInfo envInfo;

        public EXStage()
            : base()
        {
        }

        public static EXStage craetStage(EXLayerManager layers, EnvinitInfo info)
        {
            EXStage ins = layers.gameObject.AddComponent<EXStage>();
            ins.envInfo = info;
            ins.layers = layers;
            ins.objName = "stage";
            ins.Initialize();
            return ins;
        }

        public void UpdateParam(TAGData param)
        {
        }

        public void UpdateAheadInfo(TAGData param)
        {
        }

        public string[] getAheadFileName()
        {
            return new string[0];
        }

        public void setActionResult(EXStageLayer layer)
        {
        }
    }
}
