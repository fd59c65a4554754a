/*
 * Builds the game's own layers once in Awake: a front and back background layer plus ten front and
 * ten back graphic layers. The base class keeps its own layers. GetLayer maps a tag's layer and
 * page attributes to one of these layers, or passes the tag on to the base class. store writes
 * every layer's state as one JSON list, and restore reads it back in the same order, so the two
 * methods must change together.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using ANovel;
using ANovel.EX;

/// <summary>
/// ゲームのレイヤー、表と裏に10枚ずつ(1-7キャラ、8エフェクト、9フラッシュ)と背景
/// EXのレイヤーも持つ
/// </summary>
public class LayerManager : EXLayerManager
{
    public List<GraphicLayer> fore = new List<GraphicLayer>();
    public List<GraphicLayer> back = new List<GraphicLayer>();
    public BGLayer bgFore;
    public BGLayer bgBack;

    public void Awake()
    {
        bgFore = ANLayer.creatLayer<BGLayer>(gameObject, "bgFore", false);
        bgBack = ANLayer.creatLayer<BGLayer>(gameObject, "bgBack", true);
        for (int i = 0; i < 10; i++)
        {
            fore.Add(ANLayer.creatLayer<GraphicLayer>(gameObject, "fore" + i, false));
            back.Add(ANLayer.creatLayer<GraphicLayer>(gameObject, "back" + i, true));
        }
    }

    /// <summary>
    /// layer=base か番号、page=backで裏画面
    /// </summary>
    public override ANLayer GetLayer(Dictionary<string, string> elm)
    {
        // Only page=back picks the back page; a missing page or any other value gives the front
        // one.
        bool isBack = elm.ContainsKey("page") && elm["page"] == "back";
        int num;
        if (elm.ContainsKey("layer"))
        {
            if (elm["layer"] == "base")
            {
                return isBack ? bgBack : bgFore;
            }
            // A number indexes the lists directly, so layer=3 with page=back gives back[3]. A
            // number outside 0 to 9 throws instead of reaching the base class, while other
            // non-numeric values fall through to it.
            if (int.TryParse(elm["layer"], out num))
            {
                return isBack ? back[num] : fore[num];
            }
        }
        return base.GetLayer(elm);
    }

    public override string store(List<string> rl)
    {
        List<string> ls = new List<string>();
        ls.Add(base.store(rl));
        ls.Add(bgFore.getStoreData(rl));
        ls.Add(bgBack.getStoreData(rl));
        // Entries go out as base, bgFore, bgBack, then a fore and back pair per index, so ten
        // pairs give 23 entries.
        for (int i = 0; i < fore.Count; i++)
        {
            ls.Add(fore[i].getStoreData(rl));
            ls.Add(back[i].getStoreData(rl));
        }
        return JsonMapper.ToJson(ls);
    }

    public override void restore(List<string> dic)
    {
        int index = 0;
        // The first entry is read as a list for the base class and each later one as a single
        // layer's data. A list shorter than store's output throws.
        base.restore(ANUtility.getJsonList(dic[index++]));
        bgFore.restore(ANUtility.getJsonStoreData(dic[index++]));
        bgBack.restore(ANUtility.getJsonStoreData(dic[index++]));
        for (int i = 0; i < fore.Count; i++)
        {
            fore[i].restore(ANUtility.getJsonStoreData(dic[index++]));
            back[i].restore(ANUtility.getJsonStoreData(dic[index++]));
        }
    }
}
