/*
 * Plain data classes for time, stage, event, character, emotion, layer and transition settings,
 * with public fields that LitJson's JsonMapper fills. EnvinitInfo is the root and holds
 * dictionaries of each kind plus shared defaults. After it is filled, initialize must run so each
 * CharaInfo turns its raw poses JSON into typed PoseInfo entries. TransitionInfo also builds
 * per-tag settings by cloning a base and applying the tag's attributes.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace ANovel.EX
{
	//ステージの時間帯情報
	//時間帯が呼ばれた時にステージに上書きする情報
	public class TimeInfo
	{
		public string prefix;
		public string lightColor;
		public string lightType;
		/// <summary>
		/// Stage brightness and contrast are kept apart from charBrightness and charContrast, so a
		/// time of day can set stage and characters differently.
		/// </summary>
		public int brightness;
		public int contrast;
		public string charLightColor;
		public string charLightType;
		public int charBrightness;
		public int charContrast;
		public string trans;
	}
	
	//ステージの情報
	public class StageInfo
	{
		public string image;//画像名
		public int cox;
		public int coy;
		public int xoff;//X位置
		public int yoff;//Y位置
		public int blurx;//ブラーのシミュレーションの際のX
		public int blury;//ブラーのシミュレーションの際のY
		public int resolution;//解像度
		public int resolutionx;//解像度
		public int resolutiony;//解像度
		public string trans;//トランジションの情報
		public string dispTrans;//背景イベント時のトランジション情報
	}
	
	//イベントの情報
	public class EventInfo
	{
		public string image;//イメージ
		public string trans;//トランジション
		public int xoff;
		public int yoff;//Y位置
	}
	
	//スタンドの立ち位置情報
	public class PositionInfo
	{
		public int xpos;
		public int ypos;
		public int time;//変化にかける時間
		public string disp;//表示にトランジションを使う場合
		public int level;//表示されているレイヤ
		public string trans;
	}
	
	//スタンドの大きさ情報
	public class LevelsInfo
	{
		public string name;//レベル名
		public int xoffset;
		public int yoffset;
		public int zoom;//見た目上のサイズ（文字位置等に影響）
		public int emozoom;//アクションに影響する
		public string trans;//トランジション
		public int imgzoom;
	}
	
	/// <summary>
	/// Offset and zoom for one level of a pose, kept in PoseInfo.levels.
	/// </summary>
	public class Poselevel
	{
		public int xoffset;
		public int yoffset;
		public int zoom;
		public int emozoom;
	}
	
	//スタンドのポーズ情報
	public class PoseInfo
	{
		public string image;
		public string faceImage;
		public string msgImage;
		public string msgFaceImage;
		public int afx;
		public int afy;
		public int emoX; //エモーション位置補正X
		public int emoY; //エモーション位置補正Y
		public bool emoRev; //エモーション位置反転フラグ
		/// <summary>
		/// Starts as an empty list, so a pose whose JSON has no levels still has a list.
		/// </summary>
		public List<Poselevel> levels = new List<Poselevel>();
		/// <summary>
		/// Dresses and faces are string maps whose default entry is named by defaultDress and
		/// defaultFace; the maps stay null when the JSON omits them.
		/// </summary>
		public Dictionary<string,string> dresses;
		public string defaultDress;
		public Dictionary<string,string> faces;
		public string defaultFace;
		public string trans;
	}
	
	//スタンドのポーズ
	public class PosesInfo : Dictionary<string,PoseInfo>
	{
		/// <summary>
		/// Held beside the pose entries and filled by setPose from the defaultPose key rather than
		/// stored as an entry.
		/// </summary>
		public string defaultPose;
	}
	
	//キャラの情報
	public class CharaInfo
	{
		public string initName;
		public string standName;
		public string nameAlias;
		public string voiceName;
		public int voiceVolume;
		public string voiceFile;
		public int xoffset;//基準位置X
		public int yoffset;//基準位置Y
		public int afx;
		public int afy;
		public int emoX; //エモーション位置補正X
		public int emoY; //エモーション位置補正Y
		public bool emoRev; //エモーション位置反転フラグ
		public int fadeValue;//基本輝度値（暫定）
		public string faceLevelName;//お顔レイヤの名前
		/// <summary>
		/// Raw JSON for the poses; setPose converts it into poses_, which stays empty until then.
		/// </summary>
		public JsonData poses;//ポーズスタッグ解釈用変数
		public PosesInfo poses_ = new PosesInfo();//ポーズ
		public string defaultPose;//デフォルトポーズ
		public bool facePose;//顔が変化するか
		public bool noPose;
		public bool defaultBU;
		public string poseTrans;
		public string dressTrans;
		public string faceTrans;
		public string charTrans;
		public string dispTrans;//表示されているキャラが更新されるときのトランジション
		public Dictionary<string,object> faceArea;//お顔位置情報
		public Dictionary<string,object> faceDiffMap;
		public int faceZoom;
		public string diffTrans;
		/// <summary>
		/// noVoice is true unless the JSON sets it.
		/// </summary>
		public bool noVoice = true;
		
		/// <summary>
		/// Every key except defaultPose is a pose, written back to JSON text and read as a
		/// PoseInfo; the defaultPose value is cast to string. Example: keys defaultPose "a", a and
		/// b give poses_.defaultPose "a" and two entries, a and b. Calling it again overwrites
		/// entries by key.
		/// </summary>
		public void setPose(){
			foreach (string key in poses.Keys){
				if (key == "defaultPose"){
					poses_.defaultPose = (string)poses[key];continue;
				}
				string json = JsonMapper.ToJson(poses[key]);
				poses_[key] = JsonMapper.ToObject<PoseInfo>(json);
			}
		}
	}
	
	//キャラの表情作成用地図
	public class EmotionInfo
	{
		public string name;//表示属性
		public string image;//対応イメージ名
		public int xoff;//Emotionの位置補正
		public int yoff;
		public int action;//エモーションにきかせるアクション
		public int origin;
		public int time;
		public bool nowait;
		public bool hide;
		
		public string imageRev;
		public string actionRev;
		public int originRev;
	}
	
	//レイヤーの情報
	public class LayerInfo
	{
		public string layerDispTrans;
		public string trans;
	}
	
	//トランジションの情報
	public class TransitionInfo
	{
		public int time;//表示にかける時間
		public string method;//メソッド
		public string from;//基準レイヤのｉｄ
		public string stay;
		public bool exchange;
		/// <summary>
		/// rule starts as an empty string rather than null, and is added to resource lists as it
		/// is.
		/// </summary>
		public string rule = string.Empty;
		public bool children = true;
		public int vague = 64;
		public bool canskip = true;
		public bool sync;
		public int wait;
		public int transwait;
		public bool msgoff;
		public bool nosync;
		
		/// <summary>
		/// MemberwiseClone makes a shallow copy; every field is a value type or a string, so
		/// nothing in the copy can change the original.
		/// </summary>
		public TransitionInfo Clone(){
			return (TransitionInfo)MemberwiseClone();
		}
		
		/// <summary>
		/// Starts from a clone, so info itself is never changed. sync is checked before nosync, so
		/// nosync is ignored when both are present. An empty value sets the named flag true;
		/// otherwise bool.Parse reads it and throws on text other than true or false. Example: sync
		/// "false" gives sync false and nosync true.
		/// </summary>
		public static TransitionInfo GetTransitionInfo(TransitionInfo info,Dictionary<string,string> elm){
			TransitionInfo transInfo = info.Clone();
		
			if ( elm.ContainsKey("sync")){
				if (elm["sync"] == string.Empty){
					transInfo.sync = true;transInfo.nosync = false;
				}else{
					transInfo.sync = bool.Parse(elm["sync"]);
					transInfo.nosync = !bool.Parse(elm["sync"]);
				}
			}else if ( elm.ContainsKey("nosync")){
				if (elm["nosync"] == string.Empty){
					transInfo.sync = false;transInfo.nosync = true;
				}else{
					transInfo.sync = !bool.Parse(elm["nosync"]);
					transInfo.nosync = bool.Parse(elm["nosync"]);
				}
			}
			if ( elm.ContainsKey("msgoff")){
				if (elm["msgoff"] == string.Empty){
					transInfo.msgoff = true;
				}else{
					transInfo.msgoff = bool.Parse(elm["msgoff"]);
				}
			}
			if ( elm.ContainsKey("canskip")){
				if (elm["canskip"] == string.Empty){
					transInfo.canskip = true;
				}else{
					transInfo.canskip = bool.Parse(elm["canskip"]);
				}
			}
			// Numeric attributes use int.Parse, so a non-integer or empty value throws; an absent
			// key keeps the base value.
			if ( elm.ContainsKey("vague")){
				transInfo.vague = int.Parse(elm["vague"]);
			}
			if ( elm.ContainsKey("time")){
				transInfo.time = int.Parse(elm["time"]);
			}
			if ( elm.ContainsKey("transwait")){
				transInfo.transwait = int.Parse(elm["transwait"]);
			}
			if ( elm.ContainsKey("wait")){
				transInfo.wait = int.Parse(elm["wait"]);
			}
			return transInfo;
		}
	}
	
	//キャラ表示モードの情報
	public class EnvinitInfo
	{
		public Dictionary<string,TimeInfo> times;//取得した時間帯情報
		public string defaultTime;
		public string timeTrans;//時間帯に共通のトランジション情報
		public Dictionary<string,StageInfo> stages;//取得した背景情報
		public int bglevelz;
		public string stageDispTrans;//背景のトランジション情報
		public string stageTrans;//取得したトランジション情報
		public Dictionary<string,EventInfo> events;//取得した背景情報
		/// <summary>
		/// eventLevel starts at 5, and bothFace, showFaceMode and emoZoom 100 also have defaults,
		/// for when the JSON omits them.
		/// </summary>
		public int eventLevel = 5;
		public string eventDispTrans;//背景のトランジション情報
		public string eventTrans;//取得したトランジション情報
		public string envTrans;//取得したトランジション情報
		public Dictionary<string,PositionInfo> positions;//取得したスタンドの立ち位置情報
		public string positionTrans;
		public List<LevelsInfo> levels;//取得したスタンドの大きさ情報
		public int defaultLevel;
		public Dictionary<string,CharaInfo> characters;//取得したキャラ情報
		public int defaultXpos;
		public int defaultYpos;
		public int xoffset;
		public int yoffset;
		public bool defaultBU;
		public string clearFace;
		public bool faceApplyColor;
		public string faceLevelName;
		public bool dispNameFace;
		public bool bothFace = true;
		public Dictionary<string,string> nameFaces;//口開け顔イメージ
		public int faceFadeTime;
		public int charFadeValue;//全キャラ共通基本輝度値（暫定）
		public string poseTrans;
		public string dressTrans;
		public string faceTrans;
		public string charTrans;
		public string charDispTrans;//キャラ表示に使うトランジション情報
		public Dictionary<string,string> emotionmap;
		public Dictionary<string,EmotionInfo> emotions;//取得したエモーション情報
		public int emoX; //エモーション位置補正X
		public int emoY; //エモーション位置補正Y
		public int emoHideTime;
		public Dictionary<string,LayerInfo> layers;//取得したレイヤーイベント情報
		public string layerTrans;//レイヤーイベントに使うトランジション情報
		public string layerDispTrans;
		public bool showFaceMode = true;//お顔を表情地図からとるかどうか
		public Dictionary<string,TransitionInfo> transitions;//取得したトランジション情報。
		public int fadeValue;
		public int emoZoom = 100;
		public bool nosynctrans;//デフォルトのトランジションを同期にするか非同期にするか
		public bool allall;
		public bool allnosync;
		public Dictionary<string,JsonData> actions;
		
		/// <summary>
		/// Must run after the JSON is mapped; it calls setPose on each character, so characters
		/// must be set and each needs its poses data.
		/// </summary>
		public void initialize(){
			foreach (KeyValuePair<string,CharaInfo> pair in characters){
				pair.Value.setPose();
			}
		}
	}
}
