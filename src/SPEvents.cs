/*
 * Implements script-tag handlers for a layered visual novel engine: shaking layers, flashes,
 * transitions, message window changes, background and scene changes, and a staff roll. Each class
 * exposes its tag through the static addTagName. initialize reads the tag's parameters from
 * TAGData and prepares layers. Timed handlers register with main.eventManager.addWaitEvent,
 * advance timer in update, report completion through endCheck or endFlag, and settle layers in
 * end. Handlers share the foreground and back layer lists of LayerManager, where index i in one
 * list pairs with index i in the other, and the message layers, whose indices 0 to 3 have fixed
 * roles. FlashWaitEvent and TransWait find the events to wait for by the fixed names that
 * FlashEvent and ANTrans give themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using ANovel;

/// <summary>
/// Jitters one layer around the position it had at construction. Each segment picks a random offset
/// within plus or minus limitPos and moves there linearly over a random 20 to 50 time units,
/// starting from the previous segment's target.
/// </summary>
public class SPQuakeSubEvent
{
    GraphicLayer layer;
    float qtimer;
    float qlimit;
    /// <summary>
    /// All offsets are relative to this captured position, and end() puts the layer back here.
    /// </summary>
    Vector2 startPos;
    /// <summary>
    /// The constructor always overwrites this default with hmax and vmax, so a zero sets that axis
    /// still.
    /// </summary>
    Vector2 limitPos = new Vector2(5,5);
    /// <summary>
    /// tmpPos is the offset where the current segment starts and toPos the offset where it ends.
    /// </summary>
    Vector2 tmpPos = Vector2.zero;
    Vector2 toPos = Vector2.zero;
    /// <summary>
    /// Total shake length; once a segment would run past it, the target becomes zero so the motion
    /// heads back to the start position.
    /// </summary>
    float limitTime;
    /// <summary>
    /// Total elapsed time, kept separate from qtimer, which restarts with every segment.
    /// </summary>
    float timer;

    public SPQuakeSubEvent(GraphicLayer layer, float limitTime, float hmax,float vmax)
    {
        this.layer = layer;
        this.startPos = new Vector2(layer.left,layer.top);
        this.limitTime = limitTime;
        limitPos.x = hmax;
        limitPos.y = vmax;
        // toPos is still zero here, so this first call snaps the layer to its start position and
        // then picks the first random target.
        setQuake();
    }

    public void update(float tick)
    {
        timer += tick;
        qtimer += tick;
        // When the segment time runs out, that frame snaps to the target and starts a new segment
        // instead of interpolating.
        if(qlimit < qtimer)
        {
            setQuake();
        }
        else
        {
            // Linear interpolation from tmpPos to toPos. For example, tmpPos.x 2, toPos.x -4,
            // qtimer 10 and qlimit 40 give an offset of 2 + (-6) * 0.25 = 0.5.
            layer.left = startPos.x + tmpPos.x + (toPos.x - tmpPos.x) * qtimer / qlimit;
            layer.top = startPos.y + tmpPos.y + (toPos.y - tmpPos.y) * qtimer / qlimit;
        }
    }

    void setQuake()
    {
        //最終位置の設定
        layer.left = startPos.x + toPos.x;
        layer.top = startPos.y + toPos.y;
        // The new segment begins at the old target, so the motion stays continuous from one
        // segment to the next.
        tmpPos = toPos;
        qtimer = 0;
        toPos = new Vector2(UnityEngine.Random.Range(-limitPos.x, limitPos.x), UnityEngine.Random.Range(-limitPos.y, limitPos.y));
        qlimit = UnityEngine.Random.Range(20f, 50f);
        // Example: limitTime 300, timer 270 and a drawn qlimit of 40 give 310 > 300, so the last
        // segment returns to offset zero.
        if(qlimit + timer > limitTime)
        {
            toPos = Vector2.zero;
        }
    }

    /// <summary>
    /// Drops any partial offset the last frame left, in case the event ends mid-segment.
    /// </summary>
    public void end()
    {
        layer.left = startPos.x;
        layer.top = startPos.y;
    }
}

/// <summary>
/// Shakes up to three foreground layers vertically only, because the horizontal amplitude passed in
/// is 0.
/// </summary>
public class ShakeImage : ANEvent
{
    public static string addTagName = "shake_image";    //シーン名

    SPQuakeSubEvent shake1;
    SPQuakeSubEvent shake2;
    SPQuakeSubEvent shake3;

    //---------------------------------------------------
    //初期化
    //---------------------------------------------------
    public override void initialize(TAGData elm)
    {
        // Name and completeTrigger both take the tag name, and a click skips the shake.
        name = elm["tag"];
        skipTrigger = "SYS-CLICK";
        completeTrigger = elm["tag"];
        // Default length is 300; vmax defaults to 10.
        elm.setFloatValue("time", out limitTime, 300);
        float vmax = 0;
        elm.setFloatValue("vmax", out vmax, 10);

        // The name parameters go through MayohituInit.strageLayerConvert to become indices into
        // the foreground list.
        List<GraphicLayer> layers = ((LayerManager)main.layers).fore;
        shake1 = new SPQuakeSubEvent(layers[MayohituInit.strageLayerConvert(elm["name1"])], limitTime, 0, vmax);
        // name2 and name3 are optional; when they are absent the fields stay null, and update and
        // end check for that.
        if(elm.ContainsKey("name2"))
        {
            shake2 = new SPQuakeSubEvent(layers[MayohituInit.strageLayerConvert(elm["name2"])], limitTime, 0, vmax);
        }
        if(elm.ContainsKey("name3"))
        {
            shake3 = new SPQuakeSubEvent(layers[MayohituInit.strageLayerConvert(elm["name3"])], limitTime, 0, vmax);
        }

        main.eventManager.addWaitEvent(this);
    }

    //更新
    public override void update(float tick)
    {
        timer += tick;
        shake1.update(tick);
        if(shake2 != null)shake2.update(tick);
        if(shake3 != null)shake3.update(tick);
    }

    //終了
    public override void end()
    {
        shake1.end();
        if(shake2 != null)shake2.end();
        if(shake3 != null)shake3.end();
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        // Ends once the next tick would pass limitTime. For example, timer 290 and tick 16 give
        // 306 > 300.
        return (tick + timer > limitTime);
    }
}

/// <summary>
/// Same as ShakeImage, but the shake is horizontal: hmax, default 10, sets the amplitude and the
/// vertical one is 0.
/// </summary>
public class RollImage : ANEvent
{
    public static string addTagName = "roll_image";    //シーン名

    SPQuakeSubEvent shake1;
    SPQuakeSubEvent shake2;
    SPQuakeSubEvent shake3;

    //---------------------------------------------------
    //初期化
    //---------------------------------------------------
    public override void initialize(TAGData elm)
    {
        name = elm["tag"];
        skipTrigger = "SYS-CLICK";
        completeTrigger = elm["tag"];
        elm.setFloatValue("time", out limitTime, 300);
        float hmax = 0;
        elm.setFloatValue("hmax", out hmax, 10);

        List<GraphicLayer> layers = ((LayerManager)main.layers).fore;
        shake1 = new SPQuakeSubEvent(layers[MayohituInit.strageLayerConvert(elm["name1"])], limitTime, hmax, 0);
        if(elm.ContainsKey("name2"))
        {
            shake2 = new SPQuakeSubEvent(layers[MayohituInit.strageLayerConvert(elm["name2"])], limitTime, hmax, 0);
        }
        if(elm.ContainsKey("name3"))
        {
            shake3 = new SPQuakeSubEvent(layers[MayohituInit.strageLayerConvert(elm["name3"])], limitTime, hmax, 0);
        }

        main.eventManager.addWaitEvent(this);
    }

    //更新
    public override void update(float tick)
    {
        timer += tick;
        shake1.update(tick);
        if(shake2 != null)shake2.update(tick);
        if(shake3 != null)shake3.update(tick);
    }

    //終了
    public override void end()
    {
        shake1.end();
        if(shake2 != null)shake2.end();
        if(shake3 != null)shake3.end();
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (tick + timer > limitTime);
    }
}

/// <summary>
/// Fades an overlay on foreground layer 9 in and out count times over limitTime, using a solid
/// color or a loaded image.
/// </summary>
public class FlashEvent : ANEvent
{
    public static string addTagName = "flash";    //シーン名

    GraphicLayer layer;
    Color c;
    float flashTimer;
    float flashLimit;
    int count = 1;

    public override void initialize(TAGData elm)
    {
        name = elm["tag"];
        type.Add("FlashEvent");
        // Removes any running flash first, then renames itself FlashEvent so that the next flash
        // and FlashWaitEvent can find it by that name.
        main.eventManager.removeEvent("FlashEvent","name");
        name = "FlashEvent";
        completeTrigger = "FlashEventEnd";

        // Only the exact value "true" makes a click skip the flash; otherwise skipTrigger stays as
        // it was.
        if(elm.ContainsKey("chanskip"))
        {
            if(elm["chanskip"] == "true")
            {
                skipTrigger = "SYS-CLICK";
            }
        }
        layer = ((LayerManager)main.layers).fore[9];
        if(elm.ContainsKey("color"))
        {
            c = ANUtility.getColor(elm["color"]);
        }
        if(elm.ContainsKey("count"))
        {
            count = int.Parse(elm["count"]);
        }
        elm.setFloatValue("time", out limitTime, 200);
        // The length of one flash. flashTimer grows at twice real time, so rising over flashLimit
        // and falling over flashLimit take flashLimit of real time. With time 200 and count 2,
        // flashLimit is 100 and each flash is a 50 fade in plus a 50 fade out.
        flashLimit = limitTime / count;

        layer.image.mainClear();
        layer.image.fadeClear();
        if(!elm.ContainsKey("storage"))
        {
            // Without storage, a 2 by 2 texture in color c is stretched to cover the whole screen.
            Texture2D tex = new Texture2D(2, 2);
            tex.SetPixel(0, 0, c);
            tex.SetPixel(1, 0, c);
            tex.SetPixel(0, 1, c);
            tex.SetPixel(1, 1, c);
            tex.Apply();
            layer.image.mainTex = tex;
            layer.texSizeEqualLayerSize = true;
            layer.visible = true;
            layer.width = ANSystemConfig.scWidth;
            layer.height = ANSystemConfig.scHeight;
            layer.image.fadeParam.width = ANSystemConfig.scWidth;
            layer.image.fadeParam.height = ANSystemConfig.scHeight;
        }else{
            // With storage, the layer takes the image's own size instead of the screen size.
            layer.texSizeEqualLayerSize = false;
            layer.loadTexture(elm["storage"]);
            layer.mainTexSizeToLayerSize();
        }
        layer.visible = true;
        // Starts fully transparent at the top-left; update raises opacity on a 0 to 255 scale.
        layer.image.opacity = 0;
        layer.left = 0;
        layer.top = 0;
    }

    //更新
    public override void update(float tick)
    {
        timer += tick;
        flashTimer += tick * 2;
        if(flashTimer < flashLimit)
        {
            layer.image.opacity = flashTimer / flashLimit * 255;
        }else if(flashTimer < flashLimit * 2){
            // Second half of the cycle: opacity goes back from 255 to 0.
            layer.image.opacity = (1-(flashTimer - flashLimit)/flashLimit)*255;
        }else{
            // Wraps into the next cycle while keeping the overshoot; opacity is not changed on
            // this frame.
            flashTimer -= flashLimit * 2;
        }
    }

    //終了
    public override void end()
    {
        // Opacity is reset to full before the layer is hidden, so later users of layer 9 do not
        // start at a leftover fade level.
        layer.image.opacity = 255;
        layer.visible = false;
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (tick + timer > limitTime);
    }

    public override void restore(StoreData dic)
    {
        // After a load the flash is not resumed: the layer reference is fetched again and the
        // event is marked finished.
        base.restore(dic);
        layer = ((LayerManager)main.layers).fore[9];
        endFlag = true;
    }
}

/// <summary>
/// Blocks the script until a running FlashEvent finishes, or until a click forces it to finish when
/// canskip allows.
/// </summary>
public class FlashWaitEvent : ANEvent
{
    public static string addTagName = "wflash";    //シーン名
    bool canskip = true;
    List<ANEvent> checkEvent = new List<ANEvent>();

    public override void initialize(TAGData elm)
    {
        name = elm["tag"];
        elm.setBool("canskip",ref canskip);

        // Takes a snapshot of the flash events present at initialization; flashes started later
        // are not tracked.
        foreach(ANEvent evt in main.eventManager.containEvents("FlashEvent","name"))
        {
            checkEvent.Add(evt);
        }
    
        // With no flash running, the wait finishes at once without registering.
        if(checkEvent.Count == 0)
        {
            endFlag = true;
        }else{
            main.eventManager.addWaitEvent(this);
        }
    }

    public override void update(float tick)
    {
        foreach(ANEvent evt in checkEvent)
        {
            // The wait ends as soon as any tracked event that is still active has its endFlag set.
            if(evt.active && evt.endFlag)
            {
                endFlag = true;
            }
        }
    }

    public override void trigger(string trigger)
    {
        if(canskip)
        {
            if(trigger == "SYS-CLICK")
            {
                // Picks the active event with the least remaining time. For example, A with 300 -
                // 100 = 200 left and B with 50 left gives B.
                ANEvent minEvent = null;
                foreach(ANEvent evt in checkEvent)
                {
                    if(minEvent == null && evt.active)
                    {
                        minEvent = evt;
                        continue;
                    }
                    if(evt.active && evt.limitTime - evt.timer < minEvent.limitTime - minEvent.timer)
                    {
                        minEvent = evt;
                    }
                }
                if(minEvent != null)
                {
                    // Forces that event to end, and this wait ends with it.
                    minEvent.endFlag = true;
                    endFlag = true;
                }
            }
        }
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        // Never ends on time; only update or a click sets endFlag.
        return false;
    }
}

/// <summary>
/// Copies the background and every foreground layer into the matching back layer at the same index,
/// so the back list needs at least as many entries as the foreground list.
/// </summary>
public class BackLayerEvent : ANEvent
{
    public static string addTagName = "backlay";    //シーン名

    public override void initialize(TAGData elm)
    {
        LayerManager lmg = ((LayerManager)main.layers);
        List<GraphicLayer> flayers = lmg.fore;
        List<GraphicLayer> blayers = lmg.back;
        lmg.bgBack.copyLayer(lmg.bgFore);
        for(int i=0 ; i<flayers.Count ; i++)
        {
            blayers[i].copyLayer(flayers[i]);
        }
    }
}

/// <summary>
/// Loads storage into the layer that GetLayer selects from the tag, sizes the layer to the texture,
/// and then applies the optional layout parameters.
/// </summary>
public class ImageBaseEvent : ANEvent
{
    public static string addTagName = "image";    //シーン名

    public override void initialize(TAGData elm)
    {
        completeTrigger = "image";
        ANLayer layer = main.layers.GetLayer(elm);
        layer.loadTexture(elm["storage"]);
        layer.mainTexSizeToLayerSize();
        if(elm.ContainsKey("left"))
        {
            // The script gives the layer's left edge measured from the screen edge; the code turns
            // it into the stored position by subtracting half the screen width and adding half the
            // layer width. For example, screen 1280, layer 200 and left 0 give -540. The texture
            // is loaded first, so the new image's width is the one used.
            layer.left = float.Parse(elm["left"], CultureInfo.InvariantCulture) - ANSystemConfig.scWidth/2 + layer.width/2f;
        }
        if(elm.ContainsKey("top"))
        {
            layer.top = float.Parse(elm["top"], CultureInfo.InvariantCulture) - ANSystemConfig.scHeight/2 + layer.height/2f;
        }
        if(elm.ContainsKey("opacity"))
        {
            // Raw value, on the same 0 to 255 scale that FlashEvent uses.
            layer.image.opacity = float.Parse(elm["opacity"], CultureInfo.InvariantCulture);
        }
        if(elm.ContainsKey("visible"))
        {
            // bool.Parse accepts only true or false in any letter case and throws on other text.
            layer.visible = bool.Parse(elm["visible"]);
        }
    }
}

/// <summary>
/// Applies the same position, opacity and visibility parameters as ImageBaseEvent without loading
/// anything, using the layer's current size.
/// </summary>
public class LayoptEvent : ANEvent
{
    public static string addTagName = "layopt";    //シーン名

    public override void initialize(TAGData elm)
    {
        ANLayer layer = main.layers.GetLayer(elm);
        if(elm.ContainsKey("left"))
        {
            layer.left = float.Parse(elm["left"], CultureInfo.InvariantCulture) - ANSystemConfig.scWidth/2 + layer.width/2f;
        }
        if(elm.ContainsKey("top"))
        {
            layer.top = float.Parse(elm["top"], CultureInfo.InvariantCulture) - ANSystemConfig.scHeight/2 + layer.height/2f;
        }
        if(elm.ContainsKey("opacity"))
        {
            layer.image.opacity = float.Parse(elm["opacity"], CultureInfo.InvariantCulture);
        }
        if(elm.ContainsKey("visible"))
        {
            layer.visible = bool.Parse(elm["visible"]);
        }
    }
}

/// <summary>
/// Runs a transition over limitTime, default 1000. With the layer parameter it works on one
/// foreground and back pair; without it, the whole screen moves from a camera copy to snapshots of
/// the back layers.
/// </summary>
public class ANTrans : ANEvent
{
    public static string addTagName = "trans";    //シーン名

    LayerManager layers;
    SubLayerManager slayers;
    MainCopyLayer cLayer;
    GraphicLayer fore;
    GraphicLayer back;
    bool useBack;
    Texture2D rule;

    //---------------------------------------------------
    //初期化
    //---------------------------------------------------
    public override void initialize(TAGData elm)
    {
        // TransWait looks for this fixed name.
        type.Add("ANTrans");
        name = "ANTrans";
        completeTrigger = "TransEnd";
        layers = (LayerManager)main.layers;
        elm.setFloatValue("time", out limitTime,1000);

        if (elm.ContainsKey("layer"))
        {
            int num = int.Parse(elm["layer"]);
            fore = layers.fore[num];
            back = layers.back[num];
            // useBack is true when checkOnlyTrans returns false. In that case the back layer is
            // prepared to fade too, and end() copies it into the foreground.
            useBack = !fore.checkOnlyTrans(back);
            if (useBack)
            {
                if (elm.ContainsKey("rule"))
                {
                    back.loadRuleTexture(elm["rule"]);
                    // Both layers share one rule texture, so they dissolve with the same pattern.
                    fore.image.ruleTex = back.image.ruleTex;
                }
                back.image.backCopy();
                back.image.mainClear();
                fore.trans = true;
                back.trans = true;
            }
            else
            {
                // Otherwise the foreground fades straight to the back layer's main texture, and
                // the fade parameters are copied so that its layout matches.
                fore.image.fadeTex = back.image.mainTex;
                fore.image.fadeParam.copyParam(back.image.fadeParam);
                if (elm.ContainsKey("rule"))
                {
                    fore.loadRuleTexture(elm["rule"]);
                }
                fore.trans = true;
            }

        }else{
            // Whole-screen mode: temporary copies are made with the background at index 0,
            // followed by each back layer in order. end() relies on this ordering.
            slayers = (SubLayerManager)main.subLayers;
            slayers.tempMainLayer.Clear();

            GraphicLayer tmp = ANLayer.creatLayer<BGLayer>(slayers.gameObject, layers.bgBack.name,false);
            tmp.copyLayer(layers.bgBack);
            slayers.tempMainLayer.Add(tmp);

            foreach(GraphicLayer ly in ((LayerManager)main.layers).back)
            {
                tmp = ANLayer.creatLayer<GraphicLayer>(slayers.gameObject, ly.name,false);
                tmp.copyLayer(ly);
                slayers.tempMainLayer.Add(tmp);
            }
        
            // The copy layer shows a camera capture of the current screen; update drives its trans
            // from 0 toward 1.
            cLayer = slayers.copyLayer;
            cLayer.startCopyCamera();
            if (elm.ContainsKey("rule"))
            {
                cLayer.loadRuleTexture(elm["rule"]);
            }
        }
    }

    //更新
    public override void update(float tick)
    {
        timer += tick;
        // Progress fraction. For example, timer 250 of 1000 gives 0.25.
        float p = timer/limitTime;
        if(fore == null)
        {
            cLayer.trans = timer/limitTime;
        }else{
            if(useBack)
            {
                back.image.trans = p;
            }
            fore.image.trans = p;
        }
    }

    //終了
    public override void end()
    {
        if(fore == null)
        {
            LayerManager lmg = ((LayerManager)main.layers);
            List<GraphicLayer> layer = slayers.tempMainLayer;
            // Temp index 0 holds the background. It becomes bgFore, and bgBack is reset to empty
            // after taking its parameters.
            lmg.bgFore.copyLayer(layer[0]);
            lmg.bgBack.copyLayer(layer[0]);
            lmg.bgBack.image.mainClear();
            lmg.bgBack.image.fadeClear();
            lmg.bgBack.image.ruleClear();
            lmg.bgBack.trans = false;

            for (int i = 0; i < lmg.fore.Count; i++)
            {
                // Foreground i takes temp i + 1 because of the background offset made in
                // initialize.
                lmg.fore[i].copyLayer(layer[i + 1]);
            }
            // The temp layers are deleted only after every copy from them has finished, and the
            // camera copy is stopped after that.
            slayers.deleteTempLayers();
            cLayer.endCopyCamera();
            List<GraphicLayer> flayers = lmg.fore;
            List<GraphicLayer> blayers = lmg.back;
            for(int i=0 ; i<flayers.Count ; i++)
            {
                // The back layers keep the new foreground parameters but lose their images, ready
                // for the next staging.
                blayers[i].copyParam(flayers[i]);
                blayers[i].image.mainClear();
                blayers[i].image.fadeClear();
                blayers[i].image.ruleClear();
                blayers[i].trans = false;
            }
        }else{
            if(useBack)
            {
                back.trans = false;
                // The back layer's finished image becomes the foreground before both layers are
                // reset.
                fore.copyLayer(back);
                back.image.trans = 0;
                back.image.ruleClear();
            }
            fore.trans = false;
            // Promotes the fade texture to the main texture, then clears the transition state so
            // the next trans starts clean.
            fore.image.fadeToMain(true);
            fore.image.trans = 0;
            fore.image.ruleClear();
        }
    }

    /// <summary>
    /// Lists the rule image, when one is given, for loading ahead of time.
    /// </summary>
    public override void getResouseList(List<string> rl,TAGData elm)
    {
        if(elm.ContainsKey("rule"))
        {
            rl.Add(elm["rule"]);
        }
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (timer + tick > limitTime);
    }
}

/// <summary>
/// Blocks the script until a running ANTrans ends, with the same click handling as FlashWaitEvent.
/// The ANTrans events are collected in start rather than in initialize.
/// </summary>
public class TransWait : ANEvent
{
    public static string addTagName = "wt";    //シーン名
    bool canskip = true;
    List<ANEvent> checkEvent = new List<ANEvent>();

    public override void initialize(TAGData elm)
    {
        setDefaultParam(elm);
        elm.setBool("canskip",ref canskip);
    }

    public override void start()
    {
        foreach(ANEvent evt in main.eventManager.containEvents("ANTrans","name"))
        {
            checkEvent.Add(evt);
        }
        if(checkEvent.Count == 0)
        {
            // With no transition running, the wait ends immediately.
            endFlag = true;
        }else{
            main.eventManager.addWaitEvent(this);
        }
    }

    public override void update(float tick)
    {
        foreach(ANEvent evt in checkEvent)
        {
            if(evt.active && evt.endFlag)
            {
                endFlag = true;
            }
        }
    }

    public override void end()
    {
        // Releases the references to the tracked events once the wait is over.
        checkEvent.Clear();
    }

    public override void trigger(string trigger)
    {
        if(canskip)
        {
            if(trigger == "SYS-CLICK")
            {
                ANEvent minEvent = null;
                foreach(ANEvent evt in checkEvent)
                {
                    if(minEvent == null && evt.active)
                    {
                        minEvent = evt;
                        continue;
                    }
                    if(evt.active && evt.limitTime - evt.timer < minEvent.limitTime - minEvent.timer)
                    {
                        minEvent = evt;
                    }
                }
                if(minEvent != null)
                {
                    minEvent.endFlag = true;
                    endFlag = true;
                }
            }
        }
    }

    public override bool endCheck(float tick){
        return false;
    }
    /// <summary>
    /// canskip is saved together with the base state, and restore reads it back.
    /// </summary>
    public override void store(List<string> rl,StoreData dic)
    {
        base.store(rl,dic);
        dic["canskip"] = canskip;
    }
    public override void restore(StoreData dic)
    {
        base.restore(dic);
        canskip = dic.getBool("canskip");
    }

}

//*****************************************************
//テキストの表示用とかメッセージ表示用とか色々
//*****************************************************
public class InitMessage : ANEvent
{
    /// <summary>
    /// Sets up the message layers: 0 is a window using w_message, 1 a window using s_message with a
    /// much larger top margin, and 2 a hidden name plate at a fixed position.
    /// </summary>
    public static string addTagName = "init_message";    //シーン名
    
    public override void initialize(TAGData elm)
    {
        List<MessageLayer> layer = main.syslayers.messages;
        layer[0].defaultFont.face = "MTLc3m";
        layer[0].defaultFont.height = 24;
        layer[0].defaultFont.shadow = true;
        layer[0].defaultLineSpacing = 6;
        layer[0].visible = false;
        layer[0].loadTexture("w_message");
        layer[0].mainTexSizeToLayerSize();
        layer[0].margin = new Vector4(60, 50, 60, 50);
        layer[0].defaultOpacity = 255;
        layer[0].textClear();

        layer[1].defaultFont.face = "MTLc3m";
        layer[1].defaultFont.shadow = true;
        layer[1].defaultFont.height = 24;
        layer[1].defaultLineSpacing = 2;
        layer[1].visible = false;
        layer[1].loadTexture("s_message");
        layer[1].mainTexSizeToLayerSize();
        layer[1].margin = new Vector4(56, 482, 66, 20);
        layer[1].defaultOpacity = 255;
        layer[1].textClear();

        layer[2].visible = false;
        layer[2].top = 109.5f;
        layer[2].left = -405.5f;

    }
    
    /// <summary>
    /// The two window textures are listed for loading ahead of time.
    /// </summary>
    public override void getResouseList(List<string> rl,TAGData elm)
    {
        rl.Add("w_message");
        rl.Add("s_message");
    }
}

/// <summary>
/// Crossfades the current message layer in and fades the other window out over 500. When the
/// current layer is layer 1, name plate layer 2 also crossfades to the speaker's name image, or to
/// nothing.
/// </summary>
public class DispMessage : ANEvent
{
    public static string addTagName = "disp_message";    //シーン名
    MessageLayer show;
    MessageLayer hide;
    MessageLayer nameLayer;
    public override void initialize(TAGData elm)
    {
        name = elm["tag"];
        skipTrigger = "SYS-CLICK";
        completeTrigger = "disp_message";
        List<MessageLayer> layer = main.syslayers.messages;

        show = main.current;
        // Only window layer 1 shows a name plate; when layer 0 is shown, nameLayer stays null and
        // the plate is left as it is.
        if(layer[1] == show)
        {
            hide = layer[0];
            show.loadFadeTexture("s_message");
            show.fadeTexSizeToLayerSize();
            
            nameLayer = layer[2];
            if(elm.ContainsKey("storage"))
            {
                // Records the speaker in the log store as a dispname tag.
                main.log.addStore("[dispname name=" + MayohituInit.getName(elm["storage"]) + "]");
                nameLayer.loadFadeTexture("n_" + elm["storage"]);
                nameLayer.fadeTexSizeToLayerSize();
            }else{
                // With no speaker, the name plate fades to empty.
                nameLayer.image.fadeClear();
            }
            nameLayer.visible = true;

        }else{
            hide = layer[1];
            show.loadFadeTexture("w_message");
            show.fadeTexSizeToLayerSize();
        }

        // The hidden window's fade texture is cleared, so the crossfade takes it to empty.
        hide.image.fadeClear();
        show.visible = true;
        this.limitTime = 500;
        main.eventManager.addWaitEvent(this);
    }
    
    public override void getResouseList(List<string> rl,TAGData elm)
    {
        if(elm.ContainsKey("storage"))
        {
            rl.Add("n_" + elm["storage"]);
        }
    }

    public override void update(float tick)
    {
        timer += tick;
        // All layers share one progress value, so they fade in step.
        show.image.trans = timer/limitTime;
        hide.image.trans = timer/limitTime;
        if(nameLayer != null)
        {
            nameLayer.image.trans = timer/limitTime;
        }
    }

    public override void end()
    {
        show.image.fadeToMain(true);
        show.image.trans = 0;
        hide.image.fadeToMain(true);
        hide.image.trans = 0;
        hide.image.visible = false;
        if(nameLayer != null)
        {
            nameLayer.image.fadeToMain(true);
            nameLayer.image.trans = 0;
        }
        // Makes a temporary save once the new window is fully shown.
        main.saveload.tmpSave();
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (tick + timer > limitTime);
    }
}

/// <summary>
/// Fades every message layer to empty over 500 and then hides them all.
/// </summary>
public class HideMessage : ANEvent
{
    public static string addTagName = "hide_message";    //シーン名
    List<MessageLayer> messages;
    public override void initialize(TAGData elm)
    {
        name = elm["tag"];
        skipTrigger = "SYS-CLICK";
        // Uses the same completion trigger as DispMessage.
        completeTrigger = "disp_message";
        messages = main.syslayers.messages;

        foreach (var o in messages)
        {
            o.image.fadeClear();
        }
        this.limitTime = 500;
        main.eventManager.addWaitEvent(this);
    }
    
    /// <summary>
    /// Lists the n_ prefixed name image when storage is given.
    /// </summary>
    public override void getResouseList(List<string> rl,TAGData elm)
    {
        if(elm.ContainsKey("storage"))
        {
            rl.Add("n_" + elm["storage"]);
        }
    }

    public override void update(float tick)
    {
        timer += tick;
        foreach(MessageLayer o in messages)
        {
            o.image.trans = timer/limitTime;
        }
    }

    public override void end()
    {
        foreach(MessageLayer o in messages)
        {
            o.image.fadeToMain(true);
            o.image.trans = 0;
            o.visible = false;
        }
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (tick + timer > limitTime);
    }
}

/// <summary>
/// After hiding the windows, switches main.current to the other window. Any current layer other
/// than layer 1 makes layer 1 current.
/// </summary>
public class ChangeMessage : HideMessage
{
    public static string addTagName = "change_message";    //シーン名
    public override void end()
    {
        base.end();
        List<MessageLayer> lm = main.syslayers.messages;
        if(lm[1] == main.current)
        {
            main.current = lm[0];
        }else{
            main.current = lm[1];
        }
    }
}

/// <summary>
/// Swaps the name plate image at once, with no fade. Without storage, the generic n_etc image is
/// used and etc is logged.
/// </summary>
public class DispName : ANEvent
{
    public static string addTagName = "disp_name";    //シーン名

    public override void initialize(TAGData elm)
    {
        name = elm["tag"];

        List<MessageLayer> layer = main.syslayers.messages;
        MessageLayer nameL = layer[2];
        if(elm.ContainsKey("storage"))
        {
            main.log.addStore("[dispname name=" + MayohituInit.getName(elm["storage"]) + "]");
            nameL.loadTexture("n_" + elm["storage"]);
        }else{
            main.log.addStore("[dispname name=etc]");
            nameL.loadTexture("n_etc");
        }
        nameL.mainTexSizeToLayerSize();
    }
}

/// <summary>
/// Removes the name plate image by clearing layer 2's main texture.
/// </summary>
public class HideName : ANEvent
{
    public static string addTagName = "hide_name";    //シーン名

    public override void initialize(TAGData elm)
    {
        name = elm["tag"];

        List<MessageLayer> layer = main.syslayers.messages;
        layer[2].image.mainClear();
    }
}

/// <summary>
/// Moves the text cursor back by one character step, font height plus pitch. For example, 24 + 2
/// moves it 26 to the left.
/// </summary>
public class BackChar : ANEvent
{
    public static string addTagName = "backchar";    //シーン名

    public override void initialize(TAGData elm)
    {
        name = elm["tag"];
        main.current.drawPosX -= (main.current.font.height + main.current.pitch);
    }
}

/// <summary>
/// Appends text to the running event named text, or, when there is none, starts a new DrawText that
/// is registered before it is initialized.
/// </summary>
public class ERubyEvent : ANEvent
{
    public static string addTagName = "eruby";    //シーン名

    public override void initialize(TAGData elm)
    {
        var evt = main.eventManager.containEvent("text","name");
        if(evt == null)
        {
            DrawText text = new DrawText();
            main.eventManager.addEvent(text);
            text.initialize(elm);
            if(elm.ContainsKey("macroname"))
            {
                // Tags the new text event with the macro name so it can be told apart from others.
                text.type.Add("macroname:" + elm["macroname"]);
            }
        }else{
            (evt as DrawText).addText(elm["text"]);
        }
    }
}

//背景写真の切り替え
public class ChangeBackImage : ANEvent
{
    public static string addTagName = "change_backimage";   //シーン名

    /// <summary>
    /// Name of the last background requested. ChangeScene sets it as well.
    /// </summary>
    public static string showBG = string.Empty;

    BGLayer bg;
    bool save = false;

    //---------------------------------------------------
    //初期化
    //---------------------------------------------------
    public override void initialize(TAGData elm)
    {
        //初期化
        name = elm["tag"];
        elm.setBoolValue("save",out save,false);
        skipTrigger = "SYS-CLICK";
        // A canskip value other than "true" makes the change impossible to skip.
        if(elm.ContainsKey("canskip") && elm["canskip"] != "true")
        {
            skipTrigger = string.Empty;
        }
        //終了分の登録
        completeTrigger = "change_backimage";

        bg = ((LayerManager)main.layers).bgFore;
        
        // A hidden background is emptied first, so the fade starts from nothing rather than from a
        // stale image.
        if(!bg.visible)
        {
            bg.image.mainClear();
        }
        bg.visible = true;
        if(elm.ContainsKey("storage"))
        {
            bg.loadFadeTexture(elm["storage"]);
            showBG = elm["storage"];
        }else{
            // Without storage, the background fades to the image named black.
            bg.loadFadeTexture("black");
            showBG = "black";
        }
        bg.width = ANSystemConfig.scWidth;
        bg.height = ANSystemConfig.scHeight;
        // The fade image is sized to the full screen, like the layer.
        bg.image.fadeParam.setImageSize(new Vector2(bg.width,bg.height));

        if(elm.ContainsKey("rule"))
        {
            bg.loadRuleTexture(elm["rule"]);
        }
        // Default fade length is 300.
        elm.setFloatValue("time",out limitTime ,300);
        
        main.eventManager.addWaitEvent(this);
    }

    public override void getResouseList(List<string> rl,TAGData elm)
    {
        base.getResouseList(rl,elm);
        if(elm.ContainsKey("rule"))rl.Add(elm["rule"]);
    }

    //更新
    public override void update(float tick)
    {
        timer += tick;
        float p = timer / limitTime;
        bg.image.trans = p;
    }

    //終了
    public override void end()
    {
        bg.image.fadeToMain(true);
        bg.image.trans = 0;

        if(save)
        {
            main.saveload.tmpSave();
        }

        // The old background texture is no longer referenced at this point, so unused assets are
        // released.
        Resources.UnloadUnusedAssets();
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (tick + timer > limitTime);
    }
}

/// <summary>
/// Changes scenes in timed phases on overlay message layer 3: a fade to black until 1000, then a
/// fade from black to the storage image until 3000, a wait for a click, and a final fade out until
/// 4000.
/// </summary>
public class ChangeScene : ANEvent
{
    public static string addTagName = "change_scene";   //シーン名
    BGLayer bg;
    MessageLayer over;
    string storage;
    bool black;
    
    bool clickWait = true;

    //---------------------------------------------------
    //初期化
    //---------------------------------------------------
    public override void initialize(TAGData elm)
    {
        //初期化
        name = elm["tag"];
        //終了分の登録
        completeTrigger = "change_scene";
        bg = ((LayerManager)main.layers).bgFore;
        over = main.syslayers.messages[3];
        over.image.mainClear();
        over.visible = true;
        over.loadFadeTexture("black");
        over.fadeTexSizeToLayerSize();

        storage = elm["storage"];
        // Records the new scene image as the current background.
        ChangeBackImage.showBG = storage;
        
        main.eventManager.addWaitEvent(this);
    }

    //更新
    public override void update(float tick)
    {
        if(timer + tick < 1000)
        {
            timer += tick;
            // Phase one: the overlay fades from empty to black.
            float p = timer/1000;
            over.image.trans = p;

        }else if(timer + tick < 3000){
            timer += tick;
            // This block runs once, on the first frame after 1000. It hides all foreground layers
            // and message layers 0 to 2, puts the scene image on the overlay and a black image on
            // the background.
            if(!black)
            {
                black = true;
                List<GraphicLayer> layers = ((LayerManager)main.layers).fore;
                foreach(GraphicLayer l in layers)
                {
                    l.visible = false;
                }
                List<MessageLayer> ml = main.syslayers.messages;
                ml[0].visible = false;
                ml[1].visible = false;
                ml[2].visible = false;
                //そして、背景ロード
                over.loadTexture(storage);
                bg.loadTexture("black");
                Resources.UnloadUnusedAssets();
            }
            // Phase two goes from black back to the new image. For example, timer 1500 gives p
            // 0.25 and trans 0.75.
            float p = (timer-1000)/2000;
            over.image.trans = 1-p;
        }else if(black && !clickWait){
            float p=0;
            if(tick + timer < 4000)
            {
                timer += tick;
                p = (timer - 3000) / 1000;
                over.image.trans = p;

            }else{
                endFlag = true;
            }
        }else{
            // Waiting for the click: timer does not advance, so the sequence holds here.
            over.image.trans = 0;
        }
    }

    //終了
    public override void end()
    {
        LayerManager lmg = (LayerManager)main.layers;
        List<GraphicLayer> flayers = lmg.fore;
        List<GraphicLayer> blayers = lmg.back;
        // The back layers take the foreground parameters with empty images, matching ANTrans's
        // full-screen reset.
        for(int i=0 ; i<flayers.Count ; i++)
        {
            blayers[i].copyParam(flayers[i]);
            blayers[i].image.mainClear();
            blayers[i].image.fadeClear();
            blayers[i].image.ruleClear();
        }

        over.visible = false;
        over.image.mainClear();
        over.image.fadeClear();
        over.image.ruleClear();
    }
    
    public override void trigger(string trigger)
    {
        // Clicks count only once the black phase has started, and they clear the fade texture the
        // final fade uses.
        if(black && trigger == "SYS-CLICK")
        {
            clickWait = false;
            over.image.fadeClear();
        }
    }

    public override void getResouseList(List<string> rl,TAGData elm)
    {
        base.getResouseList(rl,elm);
        rl.Add("black");
    }
    //時間や回数で終了
    public override bool endCheck(float tick){
        // The scene change ends only when update sets endFlag.
        return false;
    }
}

/// <summary>
/// Scrolls credit images upward on foreground layers 0 and 1 at tick/19 per update, loading
/// staffroll_1, staffroll_2 and so on into the two layers by turns every 11400, until 162000.
/// </summary>
public class StaffRoll : ANEvent
{
    public static string addTagName = "staffroll";   //シーン名

    GraphicLayer next;
    GraphicLayer layer1;
    GraphicLayer layer2;

    float change=0;
    /// <summary>
    /// change starts at 0, so the first update loads staffroll_1 into layer2.
    /// </summary>
    int num=1;

    public override void initialize(TAGData elm)
    {
        UnityEngine.Resources.UnloadUnusedAssets();
        main.eventManager.addWaitEvent(this);

        limitTime = 162000;
        layer1 = ((LayerManager)main.layers).fore[0];
        layer2 = ((LayerManager)main.layers).fore[1];

        // layer1 starts black, at left 0.
        layer1.loadTexture("black");
        layer1.mainTexSizeToLayerSize();
        layer1.visible = true;
        layer1.left = 0;

        layer1.loadTexture("black");
        layer1.mainTexSizeToLayerSize();
        layer1.visible = true;

        layer2.visible = true;
        // layer2 starts 600 below the top.
        layer2.top = 600;
        layer2.left = 0;
        next = layer2;
    }

    public override void update(float tick)
    {
        timer += tick;
        change -= tick;
        if(change < 0)
        {
            nextTex();
        }
        // 11400 / 19 = 600, so each image rises 600 during its slot. A layer is reloaded every
        // 22800, by which time it has moved 1200, from 600 to -600.
        layer1.top -= tick / 19;
        layer2.top -= tick / 19;
    }

    public void nextTex()
    {
        // Adds to change rather than setting it, so the time carried over keeps the loads evenly
        // spaced.
        change += 11400;
        next.loadTexture("staffroll_" + num);
        next.mainTexSizeToLayerSize();
        next.top = 600;
        num++;
        if(next == layer1)
        {
            next = layer2;
        }else{
            next = layer1;
        }
    }

    public override void end()
    {
        // Clears and hides every foreground layer, not just the two it used, and resets top for
        // later use.
        foreach (GraphicLayer l in ((LayerManager)main.layers).fore)
        {
            l.visible = false;
            l.image.mainClear();
            l.top = 0;
        }
    }

    //時間や回数で終了
    public override bool endCheck(float tick){
        return (timer + tick > limitTime);
    }

    /// <summary>
    /// Lists black and staffroll_1 to staffroll_13 for loading ahead of time.
    /// </summary>
    public override void getResouseList(List<string> rl,TAGData elm)
    {
        rl.Add("black");
        for(int i=1; i<14 ; i++)
        {
            rl.Add("staffroll_" + i);
        }
    }
}
