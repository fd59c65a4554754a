/*
 * Two tag events manage named images. newlay creates an image from the tag's name attribute and
 * applies the tag's parameters during initialize. dellay deletes an image through the layer
 * manager on start.
 */
using UnityEngine;

namespace ANovel.EX
{
    public class EXNewLayer : ANEvent
    {
        new public static string addTagName = "newlay";
        public override void initialize(TAGData opt)
        {
            EXImage img = (main.layers as EXLayerManager).CreatImage(opt["name"]);
            //ここで設定された背景にはeffectをかけられる(TAGで管理してないので、実行時にステータスを絞る機能は無し)。
            //パス情報等は保持しない
            img.UpdateParam(opt);
        }
    }
        public class EXDeleteLayer : ANEvent
    {
        new public static string addTagName = "dellay";
        public override void start()
        {
            (main.layers as EXLayerManager).DeleteImage(name);
        }
    }

}
