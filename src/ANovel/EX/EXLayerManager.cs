/*
 * Owns the stage, the characters and the named images, builds them from the "envinit" text data,
 * and maps tag parameters to those objects and their layers. Stage and character names are
 * registered in ANovelController.tagEvent as aliases of the "stage" and "char" handlers, and each
 * image name as an alias of "layer", so a tag may use an object's name as its tag name.
 * indexChange restacks layer GameObjects by level and creation order, and store and restore save
 * everything as one flat JSON list of strings that restore reads back in the same order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;

namespace ANovel.EX
{
    public class EXLayerManager : ANLayerManager
    {
        public Dictionary<string, EXCharacter> chara = new Dictionary<string, EXCharacter>();
        public Dictionary<string, EXImage> image = new Dictionary<string, EXImage>();
        public SubLayerManager sublayer;
        /// <summary>
        /// Static, so GetTrans and GetPosition work without an instance; each Initialize replaces
        /// it.
        /// </summary>
        public static EnvinitInfo envInfo;
        public TimeInfo time;
        public EXStage stage;

        public EXLayerManager()
        {
            
        }

        /// <summary>
        /// Creation counter shared by all managers; each new fore layer takes the next value, so a
        /// higher index means created later.
        /// </summary>
        public static int index = 0;
        public override void Initialize()
        {
            string data = ANStorage.getTextData("envinit");
            envInfo = JsonMapper.ToObject<EnvinitInfo>(data);

            stage = EXStage.craetStage(this, envInfo);
            //初期化したキャラクタ、画像を参照する文を作る
            foreach (KeyValuePair<string, StageInfo> kvp in envInfo.stages)
            {
                // Aliases are added only when a "stage" handler is registered; each stage name
                // then runs that handler.
                if (ANovelController.tagEvent.ContainsKey("stage"))
                {
                    ANovelController.tagEvent[kvp.Key] = ANovelController.tagEvent["stage"];
                }
            }
            foreach (KeyValuePair<string, CharaInfo> kvp in envInfo.characters)
            {
                string name = kvp.Key;
                // A non-empty initName replaces the envinit key as the character's name, both as
                // the tag alias and as the key in chara.
                if (kvp.Value.initName != string.Empty)
                {
                    name = kvp.Value.initName;
                }
                if (ANovelController.tagEvent.ContainsKey("char"))
                {
                    ANovelController.tagEvent[name] = ANovelController.tagEvent["char"];
                }
                chara[name] = EXCharacter.craetChara(this, kvp.Value, name);
            }
        }

        /// <summary>
        /// Stage back, then stage fore, are moved to the end of the sibling list first, so
        /// everything moved after them draws above them. For each level 0 to 4, that level's
        /// character and image layers are gathered, a back layer only when its fore exists, sorted
        /// by index and moved to the end in order. For example, at level 0 an image with index 1
        /// and a character with index 3 leave the character on top. Objects with a level outside 0
        /// to 4 are not moved.
        /// </summary>
        public override void indexChange()
        {
            List<GraphicLayer> layers = new List<GraphicLayer>();
            if (stage.back)
            {
                // RectTransform is cached on first use.
                if (stage.back.rt == null)
                {
                    stage.back.rt = stage.back.transform as RectTransform;
                }
                stage.back.rt.SetAsLastSibling();
            }
            if (stage.fore)
            {
                if (stage.fore.rt == null)
                {
                    stage.fore.rt = stage.fore.transform as RectTransform;
                }
                stage.fore.rt.SetAsLastSibling();
            }
            for (int level = 0; level < 5; level++)
            {
                foreach (KeyValuePair<string, EXCharacter> kvp in chara)
                {
                    if (kvp.Value.level == level && kvp.Value.fore != null)
                    {
                        layers.Add(kvp.Value.fore);
                        if (kvp.Value.back != null)
                        {
                            layers.Add(kvp.Value.back);
                        }
                    }
                }
                foreach (KeyValuePair<string, EXImage> kvp in image)
                {
                    if (kvp.Value.level == level && kvp.Value.fore != null)
                    {
                        layers.Add(kvp.Value.fore);
                        if (kvp.Value.back != null)
                        {
                            layers.Add(kvp.Value.back);
                        }
                    }
                }
                layers.Sort(delegate(GraphicLayer x, GraphicLayer y)
                            {
                                return x.index - y.index;
                            });
                foreach (GraphicLayer layer in layers)
                {
                    if (layer.rt == null)
                    {
                        layer.rt = layer.transform as RectTransform;
                    }
                    layer.rt.SetAsLastSibling();
                }
                // Cleared so each level is sorted on its own.
                layers.Clear();
            }
        }

        /// <summary>
        /// An explicit "trans" value is looked up directly and throws KeyNotFoundException if
        /// unknown; otherwise the first tag key naming a transition is used. A match is combined
        /// with the tag through TransitionInfo.GetTransitionInfo; no match returns null.
        /// </summary>
        public static TransitionInfo GetTrans(Dictionary<string, string> elm)
        {
            TransitionInfo rv = null;
            if (elm.ContainsKey("trans"))
            {
                rv = envInfo.transitions[elm["trans"]];
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in elm)
                {
                    if (envInfo.transitions.ContainsKey(kvp.Key))
                    {
                        rv = envInfo.transitions[kvp.Key];
                        break;
                    }
                }
            }
            if (rv != null)
            {
                return TransitionInfo.GetTransitionInfo(rv, elm);
            }
            return rv;
        }

        /// <summary>
        /// Same lookup as GetTrans for position presets, returning the preset itself without
        /// combining it with the tag.
        /// </summary>
        public static PositionInfo GetPosition(Dictionary<string, string> elm)
        {
            PositionInfo rv = null;
            if (elm.ContainsKey("pos"))
            {
                rv = envInfo.positions[elm["pos"]];
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in elm)
                {
                    if (envInfo.positions.ContainsKey(kvp.Key))
                    {
                        rv = envInfo.positions[kvp.Key];
                        break;
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// 指定のキャラクタのインスタンスを取得、無い場合はnull
        /// </summary>
        /// <param name="elm"></param>
        /// <returns></returns>
        public EXCharacter GetChara(Dictionary<string, string> elm)
        {
            // Requires a "tag" entry. A "char" tag with "name" is resolved by that name alone and
            // gives null if unknown; otherwise the tag name itself, then each key, is matched
            // against character names.
            if (elm["tag"] == "char" && elm.ContainsKey("name"))
            {
                return chara.ContainsKey(elm["name"]) ? chara[elm["name"]] : null;
            }
            if (chara.ContainsKey(elm["tag"]))
            {
                return chara[elm["tag"]];
            }
            foreach (KeyValuePair<string, string> kvp in elm)
            {
                if (chara.ContainsKey(kvp.Key))
                {
                    return chara[kvp.Key];
                }
            }
            return null;
        }

        /// <summary>
        /// Repeated calls return the existing image; only a new one registers its name as an alias
        /// of the "layer" handler.
        /// </summary>
        public EXImage CreatImage(string name)
        {
            if (!image.ContainsKey(name))
            {
                image[name] = EXImage.craetImage(this, name);
                ANovelController.tagEvent[name] = ANovelController.tagEvent["layer"];
            }
            return image[name];
        }

        /// <summary>
        /// Unknown names are ignored. Destroy(img) removes only the component, since images are
        /// components on this manager's GameObject.
        /// </summary>
        public void DeleteImage(string name)
        {
            if (image.ContainsKey(name))
            {
                EXImage img = image[name];
                image.Remove(name);
                if (img.fore != null)
                {
                    img.deleteForeLayer();
                }
                if (img.back != null)
                {
                    img.deleteBackLayer();
                }
                GameObject.Destroy(img);
                ANovelController.tagEvent.Remove(name);
            }
        }

        /// <summary>
        /// Same rules as GetChara, with a "layer" tag and the image table.
        /// </summary>
        public EXImage GetImage(Dictionary<string, string> elm)
        {
            if (elm["tag"] == "layer" && elm.ContainsKey("name"))
            {
                return image.ContainsKey(elm["name"]) ? image[elm["name"]] : null;
            }
            if (image.ContainsKey(elm["tag"]))
            {
                return image[elm["tag"]];
            }
            foreach (KeyValuePair<string, string> kvp in elm)
            {
                if (image.ContainsKey(kvp.Key))
                {
                    return image[kvp.Key];
                }
            }
            return null;
        }

        /// <summary>
        /// 指定のオブジェクトのインスタンスを取得、無い場合はnull
        /// </summary>
        /// <param name="elm"></param>
        /// <returns></returns>
        public EXObject GetObject(TAGData elm)
        {
            // Fixed priority: "layer" naming an image or the stage, then "target" naming a
            // character or the stage, then each key checked against images, characters and
            // "stage". A "layer" value naming a character is not matched by the first step.
            if (elm.ContainsKey("layer"))
            {
                if (image.ContainsKey(elm["layer"]))
                {
                    return image[elm["layer"]];
                }
                if (elm["layer"] == "stage")
                {
                    return stage;
                }
            }
            if (elm.ContainsKey("target"))
            {
                if (chara.ContainsKey(elm["target"]))
                {
                    return chara[elm["target"]];
                }
                if (elm["target"] == "stage")
                {
                    return stage;
                }
            }
            foreach (string s in elm.Keys)
            {
                if (image.ContainsKey(s))
                {
                    return image[s];
                }
                if (chara.ContainsKey(s))
                {
                    return chara[s];
                }
                if (s == "stage")
                {
                    return stage;
                }
            }

            return null;
        }

        /// <summary>
        /// Same priority as GetObject, but returns the object's back layer if it has one, else
        /// fore; an object with neither falls through to the next check.
        /// </summary>
        public override ANLayer GetLayer(Dictionary<string, string> elm)
        {
            if (elm.ContainsKey("layer"))
            {
                if (image.ContainsKey(elm["layer"]))
                {
                    EXImage img = image[elm["layer"]];
                    if (img.back != null)
                    {
                        return img.back;
                    }
                    else if (img.fore != null)
                    {
                        return img.fore;
                    }
                }
                else if (elm["layer"] == "stage")
                {
                    if (stage.back != null)
                    {
                        return stage.back;
                    }
                    else if (stage.fore != null)
                    {
                        return stage.fore;
                    }
                }
            }
            if (elm.ContainsKey("target"))
            {
                if (chara.ContainsKey(elm["target"]))
                {
                    EXCharacter cha = chara[elm["target"]];
                    if (cha.back != null)
                    {
                        return cha.back;
                    }
                    else if (cha.fore != null)
                    {
                        return cha.fore;
                    }
                }
                else if (elm["target"] == "stage")
                {
                    if (stage.back != null)
                    {
                        return stage.back;
                    }
                    else if (stage.fore != null)
                    {
                        return stage.fore;
                    }
                }
            }
            foreach (string s in elm.Keys)
            {
                if (image.ContainsKey(s))
                {
                    EXImage img = image[s];
                    if (img.back != null)
                    {
                        return img.back;
                    }
                    else if (img.fore != null)
                    {
                        return img.fore;
                    }
                }
                if (chara.ContainsKey(s))
                {
                    EXCharacter cha = chara[s];
                    if (cha.back != null)
                    {
                        return cha.back;
                    }
                    else if (cha.fore != null)
                    {
                        return cha.fore;
                    }
                }
                if (s == "stage")
                {
                    if (stage.back != null)
                    {
                        return stage.back;
                    }
                    else if (stage.fore != null)
                    {
                        return stage.fore;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches each layer's ToString(), checking the stage, then characters, then images; null
        /// when none match.
        /// </summary>
        public override ANLayer GetLayer(string layer)
        {
            if (stage.fore != null && stage.fore.ToString() == layer)
            {
                return stage.fore;
            }
            else if (stage.back != null && stage.back.ToString() == layer)
            {
                return stage.back;
            }
            foreach (KeyValuePair<string, EXCharacter> kvp in chara)
            {
                if (kvp.Value.fore != null && kvp.Value.fore.ToString() == layer)
                {
                    return kvp.Value.fore;
                }
                else if (kvp.Value.back != null && kvp.Value.back.ToString() == layer)
                {
                    return kvp.Value.back;
                }
            }
            foreach (KeyValuePair<string, EXImage> kvp in image)
            {
                if (kvp.Value.fore != null && kvp.Value.fore.ToString() == layer)
                {
                    return kvp.Value.fore;
                }
                else if (kvp.Value.back != null && kvp.Value.back.ToString() == layer)
                {
                    return kvp.Value.back;
                }
            }
            return null;
        }

        /// <summary>
        /// Hands a changed layer to the object owning it so that object's fields take the layer's
        /// values.
        /// </summary>
        public void setActionResult(GraphicLayer target)
        {
            if (stage.fore == target)
            {
                stage.setActionResult(target as EXStageLayer);
            }
            if (stage.back == target)
            {
                stage.setActionResult(target as EXStageLayer);
            }
            foreach (KeyValuePair<string, EXCharacter> kvp in chara)
            {
                if (kvp.Value.fore == target)
                {
                    kvp.Value.setActionResult(target as EXCharacterLayer);
                }
                else if (kvp.Value.back == target)
                {
                    kvp.Value.setActionResult(target as EXCharacterLayer);
                }
            }
            foreach (KeyValuePair<string, EXImage> kvp in image)
            {
                if (kvp.Value.fore == target)
                {
                    kvp.Value.setActionResult(target as EXImageLayer);
                }
                else if (kvp.Value.back == target)
                {
                    kvp.Value.setActionResult(target as EXImageLayer);
                }
            }
        }


        /// <summary>
        /// 情報の保存
        /// </summary>
        /// <param name="rl"></param>
        public override string store(List<string> rl)
        {

            // Layout: begintrans and endtrans as "True" or "False", the stage, one entry per
            // character in dictionary order, then a name and data pair per image. With 2
            // characters and 1 image that is 7 entries.
            List<string> ls = new List<string>();
            ls.Add(begintrans + string.Empty);
            ls.Add(endtrans + string.Empty);

            //ステージ
            ls.Add(stage.store(rl));

            foreach (KeyValuePair<string, EXCharacter> kvp in chara)
            {
                ls.Add(kvp.Value.store(rl));
            }
            foreach (KeyValuePair<string, EXImage> kvp in image)
            {
                ls.Add(kvp.Key);
                ls.Add(kvp.Value.store(rl));
            }
            return JsonMapper.ToJson(ls);
        }

        /// <summary>
        /// 情報の復元
        /// </summary>
        /// <param name="dic"></param>
        public override void restore(List<string> dic)
        {
            // Characters are not looked up by name: one entry is read per existing character in
            // enumeration order, so the character set and order must match those at save time.
            int index = 0;

            // Flags are restored before any object, so back layers rebuilt during a saved
            // transition go under the sublayer.
            begintrans = bool.Parse(dic[index++]);
            endtrans = bool.Parse(dic[index++]);

            //ステージ
            stage.restore(ANUtility.getJsonStoreData(dic[index++]));

            foreach (KeyValuePair<string, EXCharacter> kvp in chara)
            {
                kvp.Value.restore(ANUtility.getJsonStoreData(dic[index++]));
            }
            //画像は名前を列挙してから、DELETEする
            List<string> deletelist = new List<string>();
            // Names are copied first because DeleteImage removes entries from the dictionary being
            // iterated.
            foreach (KeyValuePair<string, EXImage> kvp in image)
            {
                deletelist.Add(kvp.Key);
            }
            foreach (string key in deletelist)
            {
                DeleteImage(key);
            }
            // Each remaining pair is name then data; CreatImage(dic[index++]) is evaluated before
            // restore's argument, so the name is read first.
            while (index < dic.Count)
            {
                CreatImage(dic[index++]).restore(ANUtility.getJsonStoreData(dic[index++]));
            }
            // Restacks once every layer exists again.
            indexChange();
        }
    }
}
