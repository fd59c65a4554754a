/*
 * Scene objects for the extended layer system: EXObject holds the geometry, level, event state and
 * the two state dictionaries, and EXCharacter and EXImage add a fore layer and an optional back
 * layer and move values between tags, fields and those layers. A character resolves tag keys into
 * a pose, face and dress through its CharaInfo, keeping one set for what is displayed (stateInfo)
 * and one for what read-ahead has reached (aheadInfo), and builds its body and face image paths
 * from the pose's templates. An image takes its texture path straight from the "file" parameter.
 * Layers are created with craetLayer, fore before back, filled with setTexture, and read back with
 * setActionResult; store and restore write and rebuild all of this as JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using LitJson;
using UnityEngine.UI;

namespace ANovel.EX
{
    public class EXCharacter : EXObject
    {
        /// <summary>
        /// Pose, face and dress tables for this character, read by Initialize, getUpdateParam and
        /// getFileName, so it must be set before any of them run.
        /// </summary>
        CharaInfo info;

        public EXCharacter()
            : base()
        {
        }

        /// <summary>
        /// info.setPose() must run before Initialize, which reads info.poses_ for the default pose.
        /// objName is set after Initialize, and craetLayer builds layer names from it, so layers
        /// can only be created once this returns.
        /// </summary>
        public static EXCharacter craetChara(EXLayerManager layers, CharaInfo info, string name)
        {
            //ポーズ情報の初期化
            info.setPose();

            EXCharacter ins = layers.gameObject.AddComponent<EXCharacter>();
            ins.info = info;
            ins.Initialize();
            ins.objName = name;
            ins.layers = layers;
            return ins;
        }

        /// <summary>
        /// Without back, creates fore and gives it the next value of the static
        /// EXLayerManager.index, which indexChange uses to order layers of equal level. With back,
        /// the new layer is linked to fore through pear in both directions; outside a transition it
        /// is created on this object's GameObject, while layers.begintrans is set it goes under the
        /// sublayer manager's GameObject and starts as a copy of fore when fore exists.
        /// </summary>
        public override EXLayer craetLayer(bool back = false)
        {
            if (!back)
            {
                fore = ANLayer.creatLayer<EXCharacterLayer>(gameObject, objName + "-fore", false);
                fore.index = EXLayerManager.index++;
                return fore;
            }
            if (!layers.begintrans)
            {
                this.back = ANLayer.creatLayer<EXCharacterLayer>(gameObject, objName + "-back", true);
                this.fore.pear = this.back;
                this.back.pear = this.fore;
            }
            else
            {
                this.back = ANLayer.creatLayer<EXCharacterLayer>(layers.sublayer.gameObject, objName + "-back", true);
                if (fore != null)
                {
                    this.back.copyLayer(fore);
                    this.fore.pear = this.back;
                    this.back.pear = this.fore;
                }
            }
            return this.back;
        }

        /// <summary>
        /// base.Initialize replaces both dictionaries, so these defaults start from empty. Face and
        /// dress are set only when the default pose exists in poses_; otherwise both dictionaries
        /// hold just "pose". Existing layers are destroyed, so a repeated call leaves the character
        /// hidden and without layers.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            stateInfo["pose"] = info.poses_.defaultPose;
            aheadInfo["pose"] = stateInfo["pose"];
            if (info.poses_.ContainsKey(stateInfo["pose"]))
            {
                stateInfo["face"] = info.poses_[stateInfo["pose"]].defaultFace;
                stateInfo["dress"] = info.poses_[stateInfo["pose"]].defaultDress;
                aheadInfo["face"] = stateInfo["face"];
                aheadInfo["dress"] = stateInfo["dress"];
            }
            if (fore != null)
            {
                GameObject.Destroy(fore.gameObject);
                fore = null;
            }
            if (back != null)
            {
                GameObject.Destroy(back.gameObject);
                back = null;
            }
        }

        //呼び出し情報とInfo情報から、表示状態とパラメータを更新する
        public void UpdateParam(TAGData param)
        {
            // Resolution starts from the displayed pose, so a tag naming only a face or dress is
            // looked up in that pose's tables.
            Dictionary<string, string> list = getUpdateParam(stateInfo["pose"], param, info);
            foreach (string str in new string[] { "pose", "face", "dress", "pos" })
            {
                if (list.ContainsKey(str))
                {
                    stateInfo[str] = list[str];
                }
            }

            // A named position preset supplies both offsets first; xpos and ypos are read after
            // it, so they take precedence when present.
            PositionInfo position = EXLayerManager.GetPosition(param);
            if (position != null)
            {
                xoffset = position.xpos;
                yoffset = position.ypos;
            }
            param.setInt("xpos", ref xoffset);
            param.setInt("ypos", ref yoffset);
            param.setInt("opacity", ref opacity);
            param.setInt("rotate", ref rotate);
            param.setInt("level", ref level);
            // "scale" sets both axes to one percentage and goes through int.Parse, which throws on
            // a non-integer value; only without it are xscale and yscale read.
            if (param.ContainsKey("scale"))
            {
                zoomx = int.Parse(param["scale"]);
                zoomy = zoomx;
            }
            else
            {
                param.setInt("xscale", ref zoomx);
                param.setInt("yscale", ref zoomy);
            }
        }

        /// <summary>
        /// Same resolution as UpdateParam but against aheadInfo, so read-ahead advances without
        /// touching stateInfo, offsets or zoom.
        /// </summary>
        public void UpdateAheadInfo(TAGData dic)
        {
            Dictionary<string, string> list = getUpdateParam(aheadInfo["pose"], dic, info);
            foreach (string str in new string[] { "pose", "face", "dress", "pos" })
            {
                if (list.ContainsKey(str))
                {
                    aheadInfo[str] = list[str];
                }
            }
        }

        public string[] getImageFileName()
        {
            return getFileName(stateInfo, info);
        }

        //状態を変更した時のファイル名を取得するメソッド
        public string[] getImageTmpFileName(TAGData param)
        {
            // stateInfo is copied so the file names for a proposed change can be computed without
            // altering the displayed state; keys the tag leaves unresolved keep their current
            // values.
            Dictionary<string, string> list = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in stateInfo)
            {
                list[kvp.Key] = kvp.Value;
            }
            foreach (KeyValuePair<string, string> kvp in getUpdateParam(list["pose"], param, info))
            {
                list[kvp.Key] = kvp.Value;
            }
            return getFileName(list, info);
        }

        //進行情報からファイル名を取得するメソッド
        public string[] getAheadFileName()
        {
            return getFileName(aheadInfo, info);
        }

        /// <summary>
        /// Returns two paths, element 0 from the pose's image template and element 1 from its
        /// faceImage template, with the literal FACE and DRESS replaced. For example, template
        /// "ch/DRESS_FACE" with face "smile" and dress "casual" gives "ch/casual_smile". The
        /// dictionary must hold "pose", "face" and "dress", and the pose must exist, or an indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static string[] getFileName(Dictionary<string, string> param, CharaInfo info)
        {
            List<string> rv = new List<string>();
            PoseInfo pose = info.poses_[param["pose"]];
            //画像ファイルのディレクトリを作る
            string img = pose.image;
            string face = pose.faceImage;
            string faceValue = param["face"];
            string dressValue = param["dress"];
            rv.Add(img.Replace("FACE", faceValue).Replace("DRESS", dressValue));
            rv.Add(face.Replace("FACE", faceValue).Replace("DRESS", dressValue));
            return rv.ToArray();
        }

        /// <summary>
        /// Returns only the keys the tag resolves. The pose comes from an explicit "pose" value,
        /// else the first tag key naming a pose, and replaces the local pose so dress and face are
        /// looked up in the new pose. An explicit "dress" or "face" value, or else the first tag
        /// key found in that pose's table, is used as a key and the table's value is stored: a key
        /// "angry" with faces mapping "angry" to "f03" gives face "f03". Unknown explicit names
        /// throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> getUpdateParam(string pose, TAGData param, CharaInfo info)
        {
            string tmp;
            Dictionary<string, string> rv = new Dictionary<string, string>();
            if (param.ContainsKey("pose"))
            {
                tmp = param["pose"];
                rv["pose"] = tmp;
                pose = tmp;
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in param)
                {
                    if (info.poses_.ContainsKey(kvp.Key))
                    {
                        tmp = kvp.Key;
                        rv["pose"] = tmp;
                        pose = tmp;
                        break;
                    }
                }
            }
            PoseInfo poseinfo = info.poses_[pose];
            if (param.ContainsKey("dress"))
            {
                rv["dress"] = poseinfo.dresses[param["dress"]];
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in param)
                {
                    if (info.poses_[pose].dresses.ContainsKey(kvp.Key))
                    {
                        rv["dress"] = poseinfo.dresses[kvp.Key];
                        break;
                    }
                }
            }

            if (param.ContainsKey("face"))
            {
                rv["face"] = poseinfo.faces[param["face"]];
            }
            else
            {
                foreach (KeyValuePair<string, string> kvp in param)
                {
                    if (info.poses_[pose].faces.ContainsKey(kvp.Key))
                    {
                        rv["face"] = poseinfo.faces[kvp.Key];
                        break;
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Paths always come from stateInfo, so the layer shows whatever UpdateParam or Initialize
        /// last set. main loads body and face into the main textures and otherwise into the fade
        /// textures; the layer is then sized to them and setChangeParam applies this object's
        /// values.
        /// </summary>
        public override void setTexture(bool fore, bool main)
        {
            string[] filenames = getImageFileName();
            EXCharacterLayer fg;
            if (fore)
            {
                fg = this.fore as EXCharacterLayer;
            }
            else
            {
                fg = this.back as EXCharacterLayer;
            }
            if (main)
            {
                fg.loadTexture(filenames[0]);
                fg.loadFaceTexture(filenames[1]);
                fg.mainTexSizeToLayerSize();
            }
            else
            {
                fg.loadFadeTexture(filenames[0]);
                fg.loadFadeFaceTexture(filenames[1]);
                fg.fadeTexSizeToLayerSize();
            }
            fg.setChangeParam(this, main);
        }

        /// <summary>
        /// Copies a layer's current geometry back into the int fields, truncating fractions (12.7
        /// becomes 12); zoom is copied, width and height are not.
        /// </summary>
        public void setActionResult(EXCharacterLayer layer)
        {
            xoffset = (int)layer.left;
            yoffset = (int)layer.top;
            rotate = (int)layer.rotate;
            opacity = (int)layer.image.opacity;
            zoomx = (int)layer.zoomx;
            zoomy = (int)layer.zoomy;
        }

        /// <summary>
        /// 情報の保存
        /// </summary>
        /// <param name="rl"></param>
        public override string store(List<string> rl)
        {
            StoreData dic = new StoreData();
            if (fore != null)
            {
                dic["fore"] = fore.getStoreData(rl);
            }
            if (back != null)
            {
                dic["back"] = back.getStoreData(rl);
            }
            defaultParamStore(dic);
            return JsonMapper.ToJson(dic);
        }

        /// <summary>
        /// 情報の復元
        /// </summary>
        /// <param name="dic"></param>
        public override void restore(StoreData dic)
        {
            // Layers are destroyed and rebuilt rather than updated. fore is created first because
            // creating back links to it, and back goes under the sublayer when layers.begintrans
            // is already set, which EXLayerManager.restore sets before restoring objects. The
            // rebuilt fore receives a new creation index.
            if (fore != null)
            {
                deleteForeLayer();
            }
            if (back != null)
            {
                deleteBackLayer();
            }
            fore = null;
            back = null;
            if (dic.ContainsKey("fore"))
            {
                craetLayer().restore(ANUtility.getJsonStoreData(dic.getString("fore")));
            }
            if (dic.ContainsKey("back"))
            {
                craetLayer(true).restore(ANUtility.getJsonStoreData(dic.getString("back")));
            }
            defaultParamRestore(dic);
        }
    }

    /// <summary>
    /// Unlike craetChara, craetImage does not call Initialize, so stateInfo and aheadInfo stay
    /// null; image store and restore write the fields directly and save no state dictionary.
    /// </summary>
    public class EXImage : EXObject
    {

        /// <summary>
        /// Texture path handed to loadTexture or loadFadeTexture; set from the "file" tag
        /// parameter.
        /// </summary>
        public string file = string.Empty;

        public EXImage()
            : base()
        {
            
        }

        public static EXImage craetImage(EXLayerManager layers, string name)
        {
            EXImage ins = layers.gameObject.AddComponent<EXImage>();
            ins.objName = name;
            ins.layers = layers;
            return ins;
        }

        public override EXLayer craetLayer(bool back = false)
        {
            if (!back)
            {
                fore = ANLayer.creatLayer<EXImageLayer>(gameObject, objName + "-fore", false);
                fore.index = EXLayerManager.index++;
                return fore;
            }
            if (!layers.begintrans)
            {
                this.back = ANLayer.creatLayer<EXImageLayer>(gameObject, objName + "-back", true);
                this.fore.pear = this.back;
                this.back.pear = this.fore;
            }
            else
            {
                this.back = ANLayer.creatLayer<EXImageLayer>(layers.sublayer.gameObject, objName + "-back", true);
                if (fore != null)
                {
                    this.back.copyLayer(fore);
                    this.fore.pear = this.back;
                    this.back.pear = this.fore;
                }
            }
            return this.back;
        }

        //呼び出し情報からパラメータを更新する
        public void UpdateParam(TAGData param)
        {
            // Unlike a character, an image takes width, height and file from the tag and reads no
            // position preset or scale keys.
            param.setInt("xpos", ref xoffset);
            param.setInt("ypos", ref yoffset);
            param.setInt("opacity", ref opacity);
            param.setInt("rotate", ref rotate);
            param.setInt("level", ref level);
            param.setInt("width", ref width);
            param.setInt("height", ref height);
            param.setString("file", ref file);
        }

        public void setChangeParam(EXImageLayer layer)
        {
            layer.left = xoffset;
            layer.top = yoffset;
            layer.rotate = rotate;
            layer.image.opacity = opacity;
            layer.width = width;
            layer.height = height;
        }

        /// <summary>
        /// Both branches load the same file into different texture slots; this method does not
        /// apply the object's values to the layer.
        /// </summary>
        public override void setTexture(bool fore, bool main)
        {
            EXLayer layer;
            if (fore)
            {
                layer = this.fore;
            }
            else
            {
                layer = this.back;
            }
            if (main)
            {
                layer.loadTexture(file);
                layer.mainTexSizeToLayerSize();
            }
            else
            {
                layer.loadFadeTexture(file);
                layer.fadeTexSizeToLayerSize();
            }
        }

        /// <summary>
        /// Mirrors setChangeParam: reads back position, rotation, opacity and size, truncated to
        /// int; zoom keeps its stored value.
        /// </summary>
        public void setActionResult(EXImageLayer layer)
        {
            xoffset = (int)layer.left;
            yoffset = (int)layer.top;
            rotate = (int)layer.rotate;
            opacity = (int)layer.image.opacity;
            width = (int)layer.width;
            height = (int)layer.height;
        }

        /// <summary>
        /// 情報の保存
        /// </summary>
        /// <param name="rl"></param>
        public override string store(List<string> rl)
        {
            StoreData dic = new StoreData();
            if (fore != null)
            {
                dic["fore"] = fore.getStoreData(rl);
            }
            if (back != null)
            {
                dic["back"] = back.getStoreData(rl);
            }
            // Same keys as defaultParamStore writes, with "file" added and "stateInfo" left out.
            dic["yoffset"] = this.yoffset;
            dic["xoffset"] = this.xoffset;
            dic["opacity"] = this.opacity;
            dic["rotate"] = this.rotate;
            dic["level"] = this.level;
            dic["zoomx"] = this.zoomx;
            dic["zoomy"] = this.zoomy;
            dic["width"] = this.width;
            dic["height"] = this.height;
            dic["STATE"] = STATE.ToString();
            dic["file"] = file;
            return JsonMapper.ToJson(dic);
        }

        /// <summary>
        /// 情報の復元
        /// </summary>
        /// <param name="dic"></param>
        public override void restore(StoreData dic)
        {
            if (fore != null)
            {
                deleteForeLayer();
            }
            if (back != null)
            {
                deleteBackLayer();
            }
            fore = null;
            back = null;
            if (dic.ContainsKey("fore"))
            {
                craetLayer().restore(ANUtility.getJsonStoreData(dic.getString("fore")));
            }
            if (dic.ContainsKey("back"))
            {
                craetLayer(true).restore(ANUtility.getJsonStoreData(dic.getString("back")));
            }
            this.xoffset = dic.getInt("xoffset");
            this.yoffset = dic.getInt("yoffset");
            this.opacity = dic.getInt("opacity");
            this.rotate = dic.getInt("rotate");
            this.level = dic.getInt("level");
            this.zoomx = dic.getInt("zoomx");
            this.zoomy = dic.getInt("zoomy");
            this.width = dic.getInt("width");
            this.height = dic.getInt("height");
            this.STATE = (EVENTMODE)Enum.Parse(typeof(EVENTMODE), dic.getString("STATE"));
            this.file = dic.getString("file");
        }
    }

    /// <summary>
    /// Base for the stage, characters and images; the virtual members here do nothing or return
    /// null and subclasses supply the behavior.
    /// </summary>
    public class EXObject : MonoBehaviour
    {

        public enum EVENTMODE
        {
            HIDE,       // 何の事前表示命令も起きていない、もしくは表示後
            HIDETRANS,
            SHOW,
            SHOWTRANS,
            CHANGE,
            ONLAYCHANGE,
            ALLTRANS
        }


        /// <summary>
        /// Layer names are built from this as objName + "-fore" and objName + "-back".
        /// </summary>
        public string objName;
        public int yoffset = 0;
        public int xoffset = 0;
        public int opacity = 255;
        public int rotate = 0;
        /// <summary>
        /// Draw band read by EXLayerManager.indexChange, which only stacks levels 0 through 4.
        /// </summary>
        public int level = 0;
        /// <summary>
        /// Zoom in percent of natural size.
        /// </summary>
        public int zoomx = 100;
        public int zoomy = 100;
        public int width = 32;
        public int height = 32;

        public EXLayerManager layers;
        public EXLayer fore, back;

        public EVENTMODE STATE = EVENTMODE.HIDE;

        public Dictionary<string, string> stateInfo;     // 現在の表示状態
        public Dictionary<string, string> aheadInfo;     // 進行済の表示状態

        public EXObject()
            : base()
        {
        }

        public virtual EXLayer craetLayer(bool back = false)
        {
            return null;
        }

        /// <summary>
        /// Callers check fore for null first, as restore and DeleteImage do.
        /// </summary>
        public void deleteForeLayer()
        {
            GameObject.Destroy(fore.gameObject);
            fore = null;
        }

        public void deleteBackLayer()
        {
            GameObject.Destroy(back.gameObject);
            back = null;
        }

        public virtual void Initialize()
        {
            stateInfo = new Dictionary<string, string>();
            aheadInfo = new Dictionary<string, string>();
            STATE = EVENTMODE.HIDE;
            InitializParam();
        }

        public virtual void InitializParam()
        {
            yoffset = 0;
            xoffset = 0;
            opacity = 255;
            rotate = 0;
            level = 0;
            zoomx = 100;
            zoomy = 100;
            width = 32;
            height = 32;
        }

        public virtual void setTexture(bool fore, bool main)
        {
        }

        /// <summary>
        /// Returns false when there is no back layer. When fore.checkOnlyTrans(back) accepts, back
        /// is destroyed, fore.image.backCopy() runs, the main textures are reloaded on fore from
        /// stateInfo, and true is returned.
        /// </summary>
        public virtual bool onlyTrans()
        {
            if (back == null)
            {
                return false;
            }
            if (fore.checkOnlyTrans(back))
            {
                deleteBackLayer();
                fore.image.backCopy();
                setTexture(true, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 情報の保存
        /// </summary>
        /// <param name="rl"></param>
        public virtual string store(List<string> rl)
        {
            StoreData dic = new StoreData();
            defaultParamStore(dic);
            return JsonMapper.ToJson(dic);
        }

        /// <summary>
        /// stateInfo is nested as a JSON string inside the outer data; STATE is kept by enum name
        /// for Enum.Parse in defaultParamRestore.
        /// </summary>
        public void defaultParamStore(StoreData dic)
        {
            dic["stateInfo"] = JsonMapper.ToJson(this.stateInfo);
            dic["yoffset"] = this.yoffset;
            dic["xoffset"] = this.xoffset;
            dic["opacity"] = this.opacity;
            dic["rotate"] = this.rotate;
            dic["level"] = this.level;
            dic["zoomx"] = this.zoomx;
            dic["zoomy"] = this.zoomy;
            dic["width"] = this.width;
            dic["height"] = this.height;
            dic["STATE"] = STATE.ToString();
        }

        /// <summary>
        /// 情報の復元
        /// </summary>
        /// <param name="dic"></param>
        public virtual void restore(StoreData dic)
        {
            defaultParamRestore(dic);
        }

        /// <summary>
        /// aheadInfo is rebuilt as a copy of stateInfo, so after loading the read-ahead state
        /// equals the displayed one. Enum.Parse throws if the stored STATE name is not an EVENTMODE
        /// member.
        /// </summary>
        public void defaultParamRestore(StoreData dic)
        {
            this.stateInfo = JsonMapper.ToObject<Dictionary<string, string>>((string)dic["stateInfo"]);
            this.aheadInfo = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in stateInfo)
            {
                this.aheadInfo[kvp.Key] = kvp.Value;
            }
            this.xoffset = dic.getInt("xoffset");
            this.yoffset = dic.getInt("yoffset");
            this.opacity = dic.getInt("opacity");
            this.rotate = dic.getInt("rotate");
            this.level = dic.getInt("level");
            this.zoomx = dic.getInt("zoomx");
            this.zoomy = dic.getInt("zoomy");
            this.width = dic.getInt("width");
            this.height = dic.getInt("height");
            this.STATE = (EVENTMODE)Enum.Parse(typeof(EVENTMODE), dic.getString("STATE"));
        }

    }
}
