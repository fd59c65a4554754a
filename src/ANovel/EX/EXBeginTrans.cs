/*
 * Opens a batch transition. Running EXTrans events are removed, and each EXAction event gets a
 * zero-tick update. Then the stage, every character and every image are set to ALLTRANS and each
 * is given a hidden back layer. While layers.begintrans is set, EXCharacterEvent edits only these
 * back layers, and EXEndTrans later commits them. The stage's back layer and the character and
 * image back layers are gathered into tempMainLayer for the copy pass, and the event finishes
 * within start.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
    public class EXBeginTrans : ANEvent
    {
        new public static string addTagName = "begintrans";
        EXLayerManager layers;
        ANEventManager eventManager;
        public override void initialize(TAGData elm)
        {
            base.initialize(elm);
            layers = main.layers as EXLayerManager;
            eventManager = main.eventManager;
        }

        public override void start()
        {
            eventManager.removeEvent("EXTrans", "type");
            foreach (ANEvent obj in eventManager.containEvents("EXAction", "type"))
            {
                obj.update(0);
            }
            //レイヤーの状態変更
            //アクションを先に終わらせる

            layers.begintrans = true;
            // The list is emptied first, so layers from an earlier batch are not carried into this
            // one.
            layers.sublayer.tempMainLayer.Clear();
            //背景
            layers.stage.STATE = EXObject.EVENTMODE.ALLTRANS;
            // The back layer starts hidden. If no later tag makes it visible, EXEndTrans hides the
            // object.
            layers.stage.craetLayer(true).visible = false;
            //キャラ
            foreach (KeyValuePair<string, EXCharacter> obj in layers.chara)
            {
                obj.Value.STATE = EXObject.EVENTMODE.ALLTRANS;
                obj.Value.craetLayer(true).visible = false;
            }
            //画像
            foreach (KeyValuePair<string, EXImage> obj in layers.image)
            {
                obj.Value.STATE = EXObject.EVENTMODE.ALLTRANS;
                obj.Value.craetLayer(true).visible = false;
            }
            //コピー用の背景レイヤー作成
            if(layers.stage.back != null)
            (main.subLayers as SubLayerManager).tempMainLayer.Add(layers.stage.back);
            //キャラ
            List<GraphicLayer> bl = new List<GraphicLayer>();
            // Levels 0 to 4 are walked in order, and each level is sorted by index, so level
            // outranks index. For example, a level-1 layer with index 2 comes after a level-0
            // layer with index 9. Objects at other levels are not added.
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

            endFlag = true;

        }

        public override void restore(StoreData dic)
        {
            base.restore(dic);
            layers = main.layers as EXLayerManager;
            eventManager = main.eventManager;
        }
    }
}
