/*
 * Handles the char tag. It finds a character from the tag's parameters and updates them. It then
 * either runs a transition on the character or, inside a begintrans batch, edits only its back
 * layer and finishes at once. Missing transition settings fall back to a 500 crossfade that is not
 * waited on. Save data keeps the parameter JSON and, while running, the handler's type name and
 * the character name, so restore can rebuild the handler by reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

namespace ANovel.EX
{
    //<char name="" state=""/>
    public class EXCharacterEvent : EXTransEvent
    {
        new public static string addTagName = "char";

        //レイヤーマネージャから情報を取得する
        public override void getTransInfo(TAGData elm)
        {
            base.getTransInfo(elm);
            if (transInfo == null)
            {
                //デフォルトのトランジション
                transInfo = new EX.TransitionInfo();
                transInfo.method = "crossfade";
                transInfo.time = 500;
                transInfo.sync = false;
                transInfo.nosync = true;
            }
        }

        public override void start()
        {
            EXCharacter c = layers.GetChara(param);
            if (c == null) { return; }
            target = c;
            // Unless noremove is given, an earlier event tagged for the same character is removed
            // first, so only the newest char tag animates that character.
            if (!param.ContainsKey("noremove"))
            {
                eventManager.removeEvent("EXChar:" + c.objName, "type");
            }
            type.Add("EXChar:" + c.objName);
            type.Add("EXTrans");
            //ファイル名が無指定の場合はオブジェクトから取り出す
            c.UpdateParam(param);
            if (param.ContainsKey("hide"))
            {
                show = false;
            }
            // During a batch no transition runs. The back layer is retextured and shown, or
            // deleted for hide, and EXEndTrans later copies it to the fore layer or hides the
            // object. With no back layer nothing changes.
            if (layers.begintrans)
            {
                if (c.back != null)
                {
                    if (show)
                    {
                        c.setTexture(false, true);
                        c.back.visible = true;
                    }
                    else
                    {
                        c.deleteBackLayer();
                    }
                }
                endFlag = true;
                return;
            }

            //トランジション情報を設定して実行
            setTrans(this.target, transInfo, show);

            // With sync the script waits for this event, and the click trigger can skip it.
            if (param.ContainsKey("sync"))
            {
                eventManager.addWaitEvent(this);
                skipTrigger = "SYS-CLICK";
            }
            layers.indexChange();
        }

        public override void getResouseList(List<string> rl, TAGData elm)
        {
            EXCharacter c = (main.layers as EXLayerManager).GetChara(elm);
            if (c != null)
            {
                c.UpdateAheadInfo(elm);
                foreach (string file in c.getAheadFileName())
                {
                    rl.Add(file);
                }
            }
        }

        public override void store(List<string> rl, StoreData dic)
        {
            standardStore(rl, dic);
            dic["param"] = LitJson.JsonMapper.ToJson(param);
            if (active)
            {
                //背景の変更は無視されるので、メインキャラクターのみ
                dic["handler"] = hander.GetType().FullName;
                dic["chara"] = target.objName;
            }
            else
            {
                if (transInfo != null)
                {
                    rl.Add(transInfo.rule);
                }
                // When not running, the rule and the character's image files for these parameters
                // are listed as resources.
                foreach (String file in layers.chara[target.objName].getImageTmpFileName(param))
                {
                    rl.Add(file);
                }
            }
        }

        public override void restore(StoreData dic)
        {
            standardRestore(dic);
            layers = main.layers as EXLayerManager;
            eventManager = main.eventManager;
            param = ANUtility.getJsonTAGData(dic.getString("param"));

            //EX
            getTransInfo(param);
            EXTransParser.UpdateTransitionInfo(transInfo, param);

            if (active)
            {
                target = layers.chara[dic.getString("chara")];
                Type hand = Type.GetType(dic.getString("handler"));
                // The stored handler type needs a constructor that takes the character and the
                // TransitionInfo, in that order.
                hander = Activator.CreateInstance(hand, new object[] { target, transInfo }) as TransHandler;
            }
        }
    }
}
