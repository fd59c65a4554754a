/*
 * Base class for the events that scenario tags run, with all times in milliseconds. initialize
 * reads the tag's attributes. ANEventManager then calls start once, and on each later frame calls
 * endCheck and update until the event finishes, then calls end once. By default an event lives on
 * a timer: update adds each tick to timer, and endCheck reports done once timer plus the coming
 * tick passes limitTime. store and restore write the base fields to a flat StoreData and read them
 * back, with type kept as a JSON list.
 */
using System.Collections.Generic;
using LitJson;

namespace ANovel
{
    /// <summary>
    /// タグで実行されるイベントの基底クラス
    /// initialize→start→毎フレームendCheckがfalseならupdate、trueかendFlagでend
    /// 時間はミリ秒
    /// </summary>
    public class ANEvent
    {
        //タグ名、イベントのクラスがそれぞれ宣言する
        public static string addTagName;

        /// <summary>
        /// Matched by ANEventManager lookups when the key is not "type".
        /// </summary>
        public string name = string.Empty;
        /// <summary>
        /// An event can carry several type labels; lookups with key "type" match if any one of them
        /// equals the value.
        /// </summary>
        public List<string> type = new List<string>();
        //このトリガーで終了する
        public string skipTrigger = string.Empty;
        //終了時に発行するトリガー
        public string completeTrigger = string.Empty;
        /// <summary>
        /// With the default of 0 and no override of endCheck, the event ends on its first frame
        /// with a positive tick, because tick + 0 &gt; 0.
        /// </summary>
        public float limitTime;
        public float timer;
        /// <summary>
        /// Set by the event itself or by a matching skipTrigger; the manager finishes an event once
        /// this is true.
        /// </summary>
        public bool endFlag;
        //開始済み
        public bool active { get; set; }

        public ANovelController main
        {
            get
            {
                return ANovelController.main;
            }
        }

        /// <summary>
        /// Overrides should call this base version so that name, skiptrigger and completetrigger
        /// are still read.
        /// </summary>
        public virtual void initialize( TAGData elm )
        {
            setDefaultParam( elm );
        }

        public virtual void start()
        {
        }

        public virtual void update( float tick )
        {
            timer += tick;
        }

        public virtual void end()
        {
        }

        /// <summary>
        /// Looks one tick ahead so the event does not run past its limit. Example: limitTime 1000,
        /// timer 990, tick 16 gives 1006 &gt; 1000, so the manager finishes the event without
        /// calling update for that frame.
        /// </summary>
        public virtual bool endCheck( float tick )
        {
            return tick + timer > limitTime;
        }

        /// <summary>
        /// The manager hands every trigger to every event it holds, whatever the event's name; the
        /// base class ignores them.
        /// </summary>
        public virtual void trigger( string trigger )
        {
        }

        /// <summary>
        /// 先読みするリソース名を追加する、initialize前のインスタンスでも呼ばれる
        /// </summary>
        public virtual void getResouseList( List<string> rl, TAGData elm )
        {
            // Only the storage attribute is collected here, and no check is made for duplicates in
            // rl.
            if ( elm.ContainsKey( "storage" ) )
            {
                rl.Add( elm["storage"] );
            }
        }

        public virtual void store( List<string> rl, StoreData dic )
        {
            standardStore( rl, dic );
        }

        public virtual void restore( StoreData dic )
        {
            standardRestore( dic );
        }

        /// <summary>
        /// 共通の属性 name, skiptrigger, completetrigger
        /// </summary>
        protected void setDefaultParam( TAGData elm )
        {
            elm.setString( "name", ref name );
            elm.setString( "skiptrigger", ref skipTrigger );
            elm.setString( "completetrigger", ref completeTrigger );
        }

        protected void standardStore( List<string> rl, StoreData dic )
        {
            dic["name"] = name;
            dic["type"] = JsonMapper.ToJson( type );
            dic["skipTrigger"] = skipTrigger;
            dic["completeTrigger"] = completeTrigger;
            // Floats are widened to double for storage and read back with getFloat in
            // standardRestore.
            dic["limitTime"] = (double)limitTime;
            dic["timer"] = (double)timer;
            dic["active"] = active;
            dic["endFlag"] = endFlag;
        }

        protected void standardRestore( StoreData dic )
        {
            name = dic.getString( "name" );
            // Replaces the whole type list with the list parsed from the stored JSON.
            type = ANUtility.getJsonList( dic.getString( "type" ) );
            skipTrigger = dic.getString( "skipTrigger" );
            completeTrigger = dic.getString( "completeTrigger" );
            limitTime = dic.getFloat( "limitTime" );
            timer = dic.getFloat( "timer" );
            active = dic.getBool( "active" );
            endFlag = dic.getBool( "endFlag" );
        }
    }
}
