/*
 * Captures the engine's running state as a JSON snapshot in memory, writes that snapshot to a
 * numbered slot file, and reads a slot back to rebuild the scene. The controller calls tmpSave
 * when a scenario starts at its first tag and at each new page, so save writes the last snapshot
 * rather than the live state. Each subsystem's store call adds resource names to a shared list. On
 * load, restore downloads those resources before it rebuilds layers, sound, log and events, then
 * hands control back to loadScenario at the saved position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;

namespace ANovel
{
    /// <summary>
    /// セーブとロード
    /// tmpSaveでその時点の状態を保持し、saveでファイルに書く
    /// </summary>
    public class ANSaveLoad
    {
        //最後のtmpSaveの内容
        public string tmpData;

        /// <summary>
        /// Reads the static controller instance at each access, so it always refers to the current
        /// scene's engine rather than holding a copy.
        /// </summary>
        public ANovelController main
        {
            get
            {
                return ANovelController.main;
            }
        }

        public static string getPath( int num )
        {
            // Slot 3, for example, maps to save3.json under the platform's persistent data folder.
            return Application.persistentDataPath + "/save" + num + ".json";
        }

        public void tmpSave()
        {
            // rl collects resource names from every store call below, and restore preloads them
            // from this list.
            List<string> rl = new List<string>();
            StoreData dic = new StoreData();
            dic["file"] = main.file;
            dic["textIndex"] = main.textIndex;
            dic["tagIndex"] = main.tagIndex;
            dic["layers"] = main.layers.store( rl );
            dic["syslayers"] = main.syslayers.store( rl );
            // Stored as an index into the message layers so restore can pick the same layer from
            // the rebuilt list.
            dic["current"] = main.syslayers.messages.IndexOf( main.current );
            dic["events"] = storeEvents( rl );
            dic["sound"] = main.sound.store( rl );
            dic["log"] = main.log.store( rl );
            dic["variables"] = JsonMapper.ToJson( ANUtility.variables );
            dic["rl"] = JsonMapper.ToJson( rl );
            // Overwrites the previous snapshot; nothing reaches disk until save is called.
            tmpData = dic.ToString();
        }

        //復帰できるイベント(restoreを持つもの)だけ保存する
        string storeEvents( List<string> rl )
        {
            List<string> list = new List<string>();
            foreach ( ANEvent e in main.eventManager.events )
            {
                // Events that inherit restore from ANEvent unchanged cannot be rebuilt, so they
                // are left out of the snapshot.
                if ( e.GetType().GetMethod( "restore" ).DeclaringType == typeof( ANEvent ) )
                {
                    continue;
                }
                StoreData data = new StoreData();
                e.store( rl, data );
                StoreData dic = new StoreData();
                // The full type name lets restore recreate the event by reflection from the same
                // assembly.
                dic["class"] = e.GetType().FullName;
                // Records membership in the wait list so restore re-adds the event with
                // addWaitEvent rather than addEvent.
                dic["wait"] = main.eventManager.waitEvents.Contains( e );
                dic["data"] = data.ToString();
                list.Add( dic.ToString() );
            }
            return JsonMapper.ToJson( list );
        }

        public void save( int num )
        {
            // Creates the folder if it does not yet exist, so the write can succeed on a first
            // run.
            Directory.CreateDirectory( Application.persistentDataPath );
            File.WriteAllText( getPath( num ), tmpData );
        }

        /// <summary>
        /// スロットがなければfalse
        /// </summary>
        public bool load( int num )
        {
            if ( !File.Exists( getPath( num ) ) )
            {
                return false;
            }
            // Restore runs as a coroutine because it waits for downloads; true means the load has
            // started, not that it has finished.
            main.StartCoroutine( restore( File.ReadAllText( getPath( num ) ) ) );
            return true;
        }

        IEnumerator restore( string json )
        {
            // While loading is raised, the controller's Update returns early, so the scenario does
            // not advance mid-restore.
            main.loading = true;
            StoreData dic = ANUtility.getJsonStoreData( json );
            string file = dic.getString( "file" );
            int textIndex = dic.getInt( "textIndex" );

            //リソースを先読みしてから復帰する
            ANResourceLoaderManager.clearResourceLoader();
            foreach ( string storage in ANUtility.getJsonList( dic.getString( "rl" ) ) )
            {
                if ( !string.IsNullOrEmpty( storage ) )
                {
                    // Resources are fetched one after another before any state is rebuilt; empty
                    // names are skipped.
                    yield return main.StartCoroutine( ANDownloader.addStreamingData( storage, file, textIndex ) );
                }
            }

            // Clears the running events first so that only the saved ones exist after restore.
            main.eventManager.clear();
            main.layers.restore( ANUtility.getJsonList( dic.getString( "layers" ) ) );
            main.syslayers.restore( ANUtility.getJsonList( dic.getString( "syslayers" ) ) );
            main.current = main.syslayers.messages[ dic.getInt( "current" ) ];
            main.sound.restore( ANUtility.getJsonList( dic.getString( "sound" ) ) );
            main.log.restore( ANUtility.getJsonList( dic.getString( "log" ) ) );
            // Discards the half-built line so the log continues cleanly from the restored
            // position.
            main.log.curentLine = string.Empty;
            ANUtility.variables = JsonMapper.ToObject<Dictionary<string, float>>( dic.getString( "variables" ) );
            foreach ( string str in ANUtility.getJsonList( dic.getString( "events" ) ) )
            {
                StoreData ed = ANUtility.getJsonStoreData( str );
                ANEvent e = Activator.CreateInstance( typeof( ANEvent ).Assembly.GetType( ed.getString( "class" ) ) ) as ANEvent;
                e.restore( ANUtility.getJsonStoreData( ed.getString( "data" ) ) );
                if ( ed.getBool( "wait" ) )
                {
                    main.eventManager.addWaitEvent( e );
                }
                else
                {
                    main.eventManager.addEvent( e );
                }
            }
            // The loaded data becomes the current snapshot, so an immediate save writes the same
            // data back.
            tmpData = json;
            // With tagIndex 0, loadScenario takes a fresh snapshot of the restored state;
            // otherwise tmpData stays the loaded json.
            main.loadScenario( file, textIndex, dic.getInt( "tagIndex" ) );
            main.loading = false;
        }
    }
}
