/*
 * Builds the whole scene at startup and drives the scenario loop each frame. Awake maps each
 * ANEvent subclass's static addTagName to its type, then creates the managers, the camera, the
 * layer roots and the splash, and Initialize loads the first scenario. Each Update reads input and
 * switches between menu, log, skip and auto states. It then ticks the event manager and runs tags
 * from the current line until an event waits, a page of text needs a click, or the line's
 * resources are not yet preloaded. The file, textIndex and tagIndex fields hold the position that
 * ANSaveLoad snapshots and restores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ANovel
{
    /// <summary>
    /// エンジン本体、シーンに置かれて全体を作り、シナリオを進める
    /// シナリオは一行ずつ実行し、テキストのある行は一ページとしてクリックを待つ
    /// </summary>
    public class ANovelController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so a later instance replaces an earlier one as the engine that other
        /// classes reach.
        /// </summary>
        public static ANovelController main;
        //タグ名とイベントのクラス
        public static Dictionary<string, Type> tagEvent = new Dictionary<string, Type>();
        //クリックパネルが押された
        public static bool clickPanel { get; set; }

        public string firstScenario = "first";
        public int seCount = 3;
        public string[] splashTexture = { "splash_0", "splash_1", "splash_2", "splash_3" };
        public float splashChangeTime = 0.5f;
        //オートモードでページを送るまでの時間(ms)
        public float autoWait = 1500;

        public ANLayerManager layers;
        public ANLayerManager subLayers;
        public SysLayerManager syslayers;
        public MessageLayer current { get; set; }
        public ANEventManager eventManager;
        public ANHistory log;
        public ANSaveLoad saveload;
        public SoundManager sound;
        public MenuManager menu;
        public ANInputManager input;

        //シナリオの位置
        public string file;
        public int textIndex;
        public int tagIndex;
        /// <summary>
        /// Parsed tags of the line at textIndex; null means runScript must parse the line again
        /// before running it.
        /// </summary>
        TAGData[] line;
        /// <summary>
        /// Becomes true once any tag on the current line is text, which makes the end of the line
        /// wait for a click.
        /// </summary>
        bool lineText;
        bool pageWait;
        /// <summary>
        /// Set by nextPage and consumed in the following Update to take a snapshot of the new page.
        /// </summary>
        bool pageStart;
        bool initialized;
        /// <summary>
        /// Prevents a second preload coroutine from starting while one is still running.
        /// </summary>
        bool preloading;
        /// <summary>
        /// Set by ANSaveLoad.restore; while it is true, Update returns early and runScript does not
        /// advance.
        /// </summary>
        public bool loading;

        public bool skipMode;
        public bool autoMode;
        public bool logMode;
        public bool menuVisible;
        float autoTimer;
        int logPage;
        string logStore;

        void Awake()
        {
            main = this;
            // The map is static, so it is cleared before the rescan to drop entries from an
            // earlier scene.
            tagEvent.Clear();
            foreach ( Type t in typeof( ANEvent ).Assembly.GetTypes() )
            {
                // DeclaredOnly means a subclass that does not declare its own addTagName is not
                // registered, even when its base class declares one.
                FieldInfo f = t.GetField( "addTagName", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly );
                // A null value leaves the type out of the map; if two types give the same name,
                // the one found later wins.
                if ( f != null && typeof( ANEvent ).IsAssignableFrom( t ) && f.GetValue( null ) != null )
                {
                    tagEvent[ (string)f.GetValue( null ) ] = t;
                }
            }

            eventManager = new ANEventManager();
            log = new ANHistory();
            saveload = new ANSaveLoad();
            // Mobile builds use touch input and other platforms use mouse input, both through the
            // same input field.
            if ( Application.isMobilePlatform )
            {
                input = new MobileInput();
            }
            else
            {
                input = new MouseInput();
            }

            GameObject camera = new GameObject( "Main Camera" );
            camera.AddComponent<Camera>();
            sound = camera.AddComponent<SoundManager>();
            // seCount channels are created here; SEEvent's buf parameter indexes into them.
            sound.creatSoundBuffer( seCount );

            LayerManager lm = creatRoot( "Layers" ).AddComponent<LayerManager>();
            SubLayerManager sub = creatRoot( "SubLayers" ).AddComponent<SubLayerManager>();
            // The sublayer link is set before either manager is initialized in Initialize.
            lm.sublayer = sub;
            layers = lm;
            subLayers = sub;
            syslayers = creatRoot( "SysLayers" ).AddComponent<SysLayerManager>();
            // Text goes to the first message layer until current is reassigned.
            current = syslayers.messages[0];

            menu = gameObject.AddComponent<MenuManager>();
            creatSplash();
        }

        //画面全体の大きさのUIオブジェクト
        static GameObject creatRoot( string name )
        {
            GameObject obj = new GameObject( name );
            // Sizes each root to the configured screen, which is 1280 by 720 with the default
            // settings.
            obj.AddComponent<RectTransform>().sizeDelta = new Vector2( ANSystemConfig.scWidth, ANSystemConfig.scHeight );
            return obj;
        }

        //スプラッシュ画面
        void creatSplash()
        {
            GameObject obj = creatRoot( "Splash" );
            ANSplash splash = obj.AddComponent<ANSplash>();
            splash.image = obj.AddComponent<RawImage>();
            // Loads one texture for each name in splashTexture, in the same order.
            splash.tex = new Texture2D[ splashTexture.Length ];
            for ( int i = 0; i < splashTexture.Length; i++ )
            {
                splash.tex[i] = ANStorage.getResouse( splashTexture[i] ) as Texture2D;
            }
            splash.changeTime = splashChangeTime;
            splash.menu = menu;
        }

        void Start()
        {
            // Only starts the streaming setup here; scenario play waits for Initialize, because
            // Update returns early until initialized is set.
            StartCoroutine( ANDownloader.getStreamingPathData() );
        }

        /// <summary>
        /// ストリーミングデータの準備ができたら呼ばれる
        /// </summary>
        public void Initialize()
        {
            layers.Initialize();
            subLayers.Initialize();
            loadScenario( firstScenario, 0, 0 );
            // Set after loadScenario, so the first Update that passes the check already has a
            // scenario loaded.
            initialized = true;
        }

        /// <summary>
        /// シナリオをその位置から始める
        /// </summary>
        public void loadScenario( string name, int index, int tag )
        {
            file = name;
            textIndex = index;
            tagIndex = tag;
            // Resets the line state so runScript reparses the line at index and, when tag is
            // nonzero, recounts text from the tags before it.
            line = null;
            lineText = false;
            pageWait = false;
            // Replaces any previous loader with one for this file, starting from index.
            ANResourceLoaderManager.clearResourceLoader();
            ANResourceLoaderManager.addResourceLoader( file, ANParser.load( file ), index );
            // A snapshot is taken only when starting at the first tag, so a load that resumes
            // mid-line keeps the snapshot it was given.
            if ( tag == 0 )
            {
                saveload.tmpSave();
            }
        }

        void Update()
        {
            if ( !initialized || !ANSystemConfig.SplashEnd || loading )
            {
                return;
            }
            // Frame time in milliseconds, the unit that autoWait and the events use.
            float tick = Time.deltaTime * 1000;
            // On mobile, a tap is also recorded as a click-panel press before input is read.
            if ( Application.isMobilePlatform && Input.GetMouseButtonDown( 0 ) )
            {
                clickPanel = true;
            }
            input.update( menuVisible );

            // While the menu is shown nothing else runs, and returnMenu closes it.
            if ( menuVisible )
            {
                menuVisible = !input.returnMenu();
                return;
            }
            // Log browsing replaces normal play until updateLog closes it.
            if ( logMode )
            {
                updateLog();
                return;
            }
            if ( input.onMenuMode() || input.onConfigMode() )
            {
                menuVisible = true;
                return;
            }
            if ( input.onLogMode() )
            {
                openLog();
                return;
            }
            // Writes the last snapshot to slot 0, which may be older than the state at this
            // moment.
            if ( input.onSaveMode() )
            {
                saveload.save( 0 );
            }
            // A successful load ends this frame; if slot 0 is missing, play continues.
            if ( input.onLoadMode() && saveload.load( 0 ) )
            {
                return;
            }
            if ( input.onSkipMode() )
            {
                skipMode = !skipMode;
            }
            if ( input.onAutoMode() )
            {
                autoMode = !autoMode;
            }
            // In skip mode every frame counts as a click.
            if ( input.next() || input.allSkip() || skipMode )
            {
                click();
            }

            eventManager.update( tick );
            // The snapshot is taken after eventManager.update has handled the page turn and before
            // runScript runs the next line's tags.
            if ( pageStart )
            {
                pageStart = false;
                saveload.tmpSave();
            }
            runScript();

            // Time counts only while the page waits and no text is still drawing; with the default
            // 1500 ms, the page turns about 1.5 seconds after its text finishes.
            if ( autoMode && pageWait && eventManager.containEvent( "text", "name" ) == null )
            {
                autoTimer += tick;
                if ( autoTimer > autoWait )
                {
                    nextPage();
                }
            }
            else
            {
                // Any other state resets the timer, so the wait starts over on the next page.
                autoTimer = 0;
            }

            // Keeps a single coroutine fetching resources for the current position.
            if ( !preloading )
            {
                StartCoroutine( preload() );
            }
        }

        IEnumerator preload()
        {
            preloading = true;
            yield return StartCoroutine( ANResourceLoaderManager.ResourceLoad( file, textIndex ) );
            preloading = false;
        }

        /// <summary>
        /// クリック、テキストを書き終えていればページを送る
        /// </summary>
        void click()
        {
            // Read before the trigger is added, so a click that completes running text (DrawText
            // skips on SYS-CLICK) does not also turn the page.
            bool drawn = eventManager.containEvent( "text", "name" ) == null;
            eventManager.addTrigger( "SYS-CLICK" );
            if ( pageWait && drawn )
            {
                nextPage();
            }
        }

        void nextPage()
        {
            log.nextPage();
            current.textClear();
            eventManager.addTrigger( "SYS-NEXTTEXT" );
            ANStorage.usetResouseCount();
            pageWait = false;
            pageStart = true;
            nextLine();
        }

        void nextLine()
        {
            textIndex++;
            tagIndex = 0;
            line = null;
            lineText = false;
        }

        /// <summary>
        /// 待ちイベントがなければ行を進める
        /// </summary>
        void runScript()
        {
            string[] lines = ANParser.data[file];
            // Runs as many tags as it can in one frame, stopping for a waiting event, a
            // click-wait, a load, the end of the file or resources that are not ready.
            while ( !eventManager.waiting && !pageWait && !loading && textIndex < lines.Length && preloaded() )
            {
                if ( line == null )
                {
                    line = ANParser.parserLine( lines[textIndex] );
                    //行の途中から始める時はそこまでのテキストも数える
                    for ( int i = 0; i < tagIndex; i++ )
                    {
                        lineText |= line[i]["tag"] == "text";
                    }
                }
                // tagIndex moves past the tag before runTag, so the stored position names the next
                // tag to run.
                if ( tagIndex < line.Length )
                {
                    TAGData elm = line[ tagIndex++ ];
                    lineText |= elm["tag"] == "text";
                    runTag( elm );
                }
                else if ( lineText )
                {
                    // A line with text ends by waiting for a click; a line of only commands moves
                    // straight to the next line.
                    pageWait = true;
                }
                else
                {
                    nextLine();
                }
            }
        }

        //ストリーミングではその行のリソースを先読みするまで進まない
        bool preloaded()
        {
            ANResourceLoaderManager.ResourceLoader l = ANResourceLoaderManager.load;
            // Without streaming data, lines are always ready. Otherwise a loader must exist that
            // is for another file, is complete, or has passed textIndex; for example, loadIndex 5
            // lets lines up to 4 run.
            return ANDownloader.StreamingPathData == null || l != null && ( l.fileName != file || l.complete || l.loadIndex > textIndex );
        }

        void runTag( TAGData elm )
        {
            Type type;
            // Unknown tags are logged and skipped, so the script keeps going.
            if ( !tagEvent.TryGetValue( elm["tag"], out type ) )
            {
                Debug.Log( "unknown tag: " + elm["tag"] );
                return;
            }
            ANEvent e = Activator.CreateInstance( type ) as ANEvent;
            // Added before initialize, so DrawText.initialize can find itself among the text
            // events and tell a new event from one already running.
            eventManager.addEvent( e );
            e.initialize( elm );
            eventManager.startEvents();
        }

        //ログ表示、読んでいたページは保存しておく
        void openLog()
        {
            // With an empty log, the log key is ignored.
            if ( log.data.Count == 0 )
            {
                return;
            }
            logMode = true;
            // Opens on the most recent page.
            logPage = log.data.Count - 1;
            // The current layer's contents are kept so updateLog can put them back when the log
            // closes.
            logStore = current.getStoreData( new List<string>() );
            showLog();
        }

        void showLog()
        {
            current.textClear();
            foreach ( TAGData elm in ANParser.parserLine( log.data[logPage] ) )
            {
                string text = elm["tag"] == "text" ? elm["text"] : string.Empty;
                if ( elm["tag"] == "dispname" )
                {
                    // A dispname tag shows the name in brackets on a line of its own.
                    text = "【" + elm["name"] + "】\n";
                }
                foreach ( char c in text )
                {
                    if ( c == '\n' )
                    {
                        current.newLine();
                    }
                    else
                    {
                        current.drawChar( c );
                    }
                }
            }
        }

        void updateLog()
        {
            // Closing the log puts back the stored page, and the wheel is not read this frame.
            if ( input.returnMenu() || input.next() )
            {
                logMode = false;
                current.restore( ANUtility.getJsonStoreData( logStore ) );
                return;
            }
            // The wheel must pass ±0.5: negative moves to older pages and positive to newer ones,
            // within the log's range.
            float delta = input.wheelDelta();
            if ( delta < -0.5f && logPage > 0 )
            {
                logPage--;
                showLog();
            }
            else if ( delta > 0.5f && logPage < log.data.Count - 1 )
            {
                logPage++;
                showLog();
            }
        }
    }
}
