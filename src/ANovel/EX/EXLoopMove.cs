/*
 * Runs the wloopmove tag, an EXMoveEvent whose path is closed back to its starting values and
 * replayed. endCheck never reports an end, so the loop stops only when the event is removed or
 * when the target-state checks in update end it; these match EXMoveEvent's. With return set, every
 * other cycle plays the path backwards. The direction flag is saved and restored together with the
 * mode.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ANovel.EX
{
    public class EXLoopMove : EXMoveEvent
    {
        new public static string addTagName = "wloopmove";
        //EX
        bool returnMode;
        bool returnFlag;

        //EX
        public override void initialize(TAGData elm)
        {
            base.initialize(elm);
            //EX return指定
            elm.setBool("return", ref returnMode);
            // Without nostop, and with no trigger already set, the next-text trigger can skip the
            // loop.
            if (string.IsNullOrEmpty(skipTrigger) && !elm.ContainsKey("nostop"))
            {
                skipTrigger = "SYS-NEXTTEXT";
            }
        }

        public override void setPathInfo()
        {
            base.setPathInfo();
            // Appending the starting left, top, opacity, zoom and rotation again makes the last
            // segment lead back to the start, so each cycle joins the next without a jump.
            path.Add(layer.left);
            path.Add(layer.top);
            path.Add(layer.image.opacity);
            path2.Add((layer as EXLayer).zoomx);
            path2.Add((layer as EXLayer).zoomy);
            path2.Add(layer.rotate);

        }

        public override void update(float tick)
        {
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


            // MoveEvent.update is not called, so the timing below replaces it. While the timer is
            // still negative from delay, nothing moves.
            timer += tick;
            if (timer > 0)
            {
                //ループモードを処理
                float t = 0;
                // Once the timer passes one full cycle of limitTime × pointCount, it wraps by one
                // cycle and, in return mode, the direction flips. For example, with a cycle of
                // 2000, a timer of 2030 becomes 30.
                if (timer > limitTime * pointCount)
                {
                    //wloopmoveはループ処理。計算誤差で一周分はみ出るので、余りを足す。
                    timer -= limitTime * pointCount;
                    //終点で戻ってくる場合は通過
                    if (returnMode)
                    {
                        returnFlag = !returnFlag;
                    }
                }
                //EXLoopMove
                if (!returnFlag)
                {
                    t = timer /(limitTime * pointCount);
                }
                else
                {
                    t = 1 - timer / (limitTime * pointCount);
                }
                // accel eases the whole cycle. With t at 0.5, accel 2 gives 0.25 and accel -2
                // gives 0.75.
                if (accel > 0)
                {
                    t = Mathf.Pow(t, accel);
                }
                else if (accel < 0)
                {
                    t = 1 - Mathf.Pow(1 - t, -accel);
                }
                // The time is capped just under a full cycle. This keeps setEXParam's segment
                // index off the final point, whose following point would lie past the end of
                // path2.
                moveFunc(Mathf.Min(limitTime * pointCount * t, limitTime * pointCount * 0.99999f));
            }
        }



        public override bool endCheck(float tick)
        {
            return false;
        }

        public override void store(List<string> rl, StoreData dic)
        {
            base.store(rl, dic);
            //EX 往復モードの保存
            dic["returnMode"] = returnMode;
            dic["returnFlag"] = returnFlag;
        }

        public override void restore(StoreData dic)
        {
            base.restore(dic);
            //EX 往復モードの復帰
            returnMode = dic.getBool("returnMode");
            returnFlag = dic.getBool("returnFlag");
           
        }
    }
}
