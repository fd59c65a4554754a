/*
 * Prefetches the resources a script file will need, one script line at a time, ahead of the
 * reader. Each ResourceLoader walks its file's lines and asks the event class registered for each
 * tag which storages it uses. It pulls those storages into the streaming cache through
 * ANDownloader. The static ResourceLoad keeps one active loader in load, the loader for the file
 * being read in current, and later loaders queued in dataList. Each call advances the active
 * loader by at most one line or switches loaders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ANovel
{
    public class ANResourceLoaderManager
    {
        public class ResourceLoader
        {
            public string fileName;
            public string[] data;
            public int loadIndex;
            public bool complete;
            public bool stop;
            private List<string> resouseList = new List<string>();

            /// <summary>
            /// Loads the resources for a single line, then returns. A line is processed when the
            /// cache has room, or when the loader is fewer than five lines ahead of the reader.
            /// With index 10, lines up to 14 load even when the cache is full.
            /// </summary>
            public IEnumerator loadResource( int index )
            {
                if ( !stop )
                {
                    if ( ANDownloader.addStrimingCheck( loadIndex ) || index + 5 > loadIndex )
                    {
                        if ( loadIndex < data.Length )
                        {
                            resouseList.Clear();

                            // Each tag's event type is created only to call getResouseList. Tags
                            // without a registered event contribute nothing.
                            TAGData[] line = ANParser.parserLine( data[ loadIndex ] );

                            foreach ( TAGData elm in line )
                            {
                                ANEvent e  = null ;
                                if (elm.ContainsKey("tag") && ANovelController.tagEvent.ContainsKey( elm["tag"] ) )
                                {
                                    e  = System.Activator.CreateInstance( ANovelController.tagEvent[ elm["tag"] ] ) as ANEvent ;
                                }

                                if ( e != null )
                                {
                                    e.getResouseList( resouseList, elm );
                                }
                            }

                            foreach ( string storage in resouseList )
                            {
                                yield return main.StartCoroutine( ANDownloader.addStreamingData( storage, fileName, loadIndex ) );
                            }

                            loadIndex ++;
                            // Returns right after one line, so complete is set only on a later
                            // call that finds no lines left.
                            yield break;
                        }

                    }
                }

                if ( loadIndex >= data.Length )
                {
                    complete = true;
                }
            }

        }

        public static ResourceLoader load = null;
        public static ResourceLoader current = null;

        public static List< ResourceLoader > dataList = new List< ResourceLoader >();

        public static ANovelController main
        {
            get
            {
                return ANovelController.main;
            }
        }

        /// <summary>
        /// currentFile and textIndex give the reader's position. textIndex limits how far ahead the
        /// loader may run and where a new loader starts.
        /// </summary>
        public static IEnumerator ResourceLoad(string currentFile, int textIndex)
        {
            if ( load != null )
            {
                if ( load.fileName == currentFile )
                {
                    current = load;
                }

                if ( load.complete )
                {
                    // When the finished loader belongs to the file being read, the next queued
                    // loader takes over.
                    if ( dataList.Count > 0 && current != null && current.fileName == load.fileName )
                    {
                        load = dataList[0];
                        dataList.RemoveAt( 0 );
                        yield return main.StartCoroutine( load.loadResource( textIndex ) );
                    }
                    else if ( current == null || current.fileName != currentFile )
                    {
                        // If the reader has moved to another file, a queued loader for that file
                        // at exactly textIndex is reused. The rest of the queue is discarded, and
                        // a new loader is queued when none matched.
                        bool containList = false;
                        foreach ( ResourceLoader rd in dataList )
                        {
                            if ( rd.fileName == currentFile && rd.loadIndex == textIndex )
                            {
                                containList = true;
                                load = rd;
                            }
                        }
                        dataList.Clear();
                        if ( !containList )
                        {
                            addResourceLoader( currentFile, ANParser.data[ currentFile ], textIndex );
                        }
                    }

                }
                else
                {
                    // Runs the unfinished loader for one more step; stop is checked inside.
                    yield return main.StartCoroutine( load.loadResource( textIndex ) );
                }
            }
            else if ( dataList.Count > 0 )
            {
                load = dataList[0];
                dataList.RemoveAt( 0 );
                yield return main.StartCoroutine( load.loadResource( textIndex ) );
            }

        }

        public static void addResourceLoader( string name, string[] data, int loadIndex = 0 )
        {
            ResourceLoader loader = new ResourceLoader();
            loader.fileName = name;
            loader.data = data;
            loader.loadIndex = loadIndex;
            loader.complete = false;

            dataList.Add( loader );
        }

        public static bool containResourceLoader( string name )
        {
            foreach ( ResourceLoader rd in dataList )
            {
                if ( rd.fileName == name )
                {
                    return true;
                }
            }
            return false;
        }
        public static void clearResourceLoader()
        {
            load = null;
            dataList.Clear();
            // Also zeroes the cache reference counts, so data prefetched for the dropped loaders
            // can be evicted.
            ANDownloader.strimingClear();
        }

    }
}
