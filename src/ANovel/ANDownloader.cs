/*
 * Keeps an in-memory cache of streamed resources keyed by storage name, with a running size total
 * and per-entry reference counts that decide eviction. getStreamingPathData runs first: it builds
 * or downloads the map from storage name to file path, preloads text resources, then marks
 * streaming as initialized and calls main.Initialize. addStreamingData either adds a reference to
 * an existing entry or downloads it through downloadData. downloadData joins numbered encrypted
 * chunks, or reads a local file when NoDecrypt is set, and stores the result. addStrimingCheck
 * evicts unreferenced entries once the total passes the limit, and strimingClear zeroes the counts
 * so entries can be evicted.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace ANovel
{
    /// <summary>
    /// 降り下ろし用クラス
    /// </summary>
    public static class ANDownloader
    {
        /// <summary>
        /// ストリーミングファイル名データ
        /// </summary>
        public static Dictionary<string,string> StreamingPathData = null;
        /// <summary>
        /// ストリーミングデータ
        /// </summary>
        public static Dictionary< string, StreamingData > StreamingDatas = new Dictionary< string, StreamingData >();
        /// <summary>
        /// The loader index of the last over-limit check that ran an eviction pass. A repeated
        /// check for the same index returns false without scanning again.
        /// </summary>
        private static int lastCheckIndex = 0;
        /// <summary>
        /// 暗号化フラグ
        /// </summary>
        public static bool NoDecrypt = false;
        public static ANovelController main
        {
            get
            {
                return ANovelController.main;
            }
        }

        /// <summary>
        /// ストリーミングデータの容量を確認する
        /// </summary>
        public static bool addStrimingCheck( int index )
        {
            // The cache counts as over the limit when allSize is greater than maxSize times
            // 1,000,000. With maxSize 50, that happens above 50,000,000. A true result means there
            // is room to keep loading; false means the limit was reached.
            if ( ANSystemConfig.maxSize * 1000f < (StreamingData.allSize / 1000f) )
            {
                if ( lastCheckIndex == index )
                {
                    return false;
                }

                lastCheckIndex = index;

                List< string > removeKeys = new List< string >();
                float ALLSize = StreamingData.allSize;

                // Only entries with no remaining references and without noDelete are dropped. The
                // keys are collected first and removed after the loop, because removing from a
                // Dictionary while enumerating it throws.
                foreach( KeyValuePair< string, StreamingData > sd in StreamingDatas )
                {
                    if( !sd.Value.noDelete && sd.Value.count == 0 )
                    {
                        ALLSize -= sd.Value.size;
                        removeKeys.Add( sd.Key );
                    }

                }
                StreamingData.allSize = ALLSize;

                foreach( string key in removeKeys )
                {
                    StreamingDatas.Remove( key ); 
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets each count to zero, except on noDelete entries, without removing anything. The data
        /// stays usable until the next over-limit check evicts it.
        /// </summary>
        public static void strimingClear()
        {
            foreach( KeyValuePair< string, StreamingData > sd in StreamingDatas )
            {
                if( !sd.Value.noDelete )
                {
                    sd.Value.count = 0;
                }
            }
        }

        ///ストリーミングファイル名データからカレントの名前を取得
        public static string getStreamingKeyPath( string key )
        {
            // Map values begin with "/", as ConvertData builds them, so the result is
            // StreamingPath followed by "/ANovel/sub/name.ext". An unknown key gives an empty
            // string, which addStreamingData treats as not streamable.
            if( StreamingPathData != null && StreamingPathData.ContainsKey( key ) )
            {
                return ANSystemConfig.StreamingPath + "/ANovel" + StreamingPathData[key];
            }
            return string.Empty;
        }

        //ストリーミングファイル番号カレントの名前を取得
        public static string getStreamingURLPath( string key, int num )
        {
            if( StreamingPathData != null && StreamingPathData.ContainsKey( key ) )
            {
                // Each numbered chunk has its own URL. The name is the MD5 hash of the mapped path
                // plus "-" and the chunk number, for example the hash of "/bgm/a.ogg-0" for the
                // first chunk. Its first character is used as a directory and the rest as the file
                // name.
                string md5 = ANEncryption.GetMD5Hash( StreamingPathData[key] + "-" + num );
                return ANSystemConfig.StreamingPath + "/ANovel/" + md5[0] + "/" + md5.Substring(1) + ".dat";
            }

            return string.Empty;
        }

        /// <summary>
        /// ストリーミングデータを追加する
        /// </summary>
        public static IEnumerator addStreamingData( string storage, string file, int index )
        {
            // An entry already in the cache just gets one more reference, which
            // ANStorage.usetResouseCount later takes back. Names missing from the path map are
            // skipped without a download.
            string keyPath = getStreamingKeyPath( storage );

            if ( StreamingDatas.ContainsKey( storage ) )
            {
                StreamingDatas[storage].count ++ ;
            }
            else if( keyPath != string.Empty )
            {
                string extenstion = Path.GetExtension( keyPath );

                yield return main.StartCoroutine( downloadData( storage, extenstion, file, index ) );
            }
        }

        /// <summary>
        /// データダウンロード
        /// </summary>
        public static IEnumerator downloadData( string storage, string extension, string file, int index, bool noDelete = false )
        {

            // cn is the next chunk number. size adds up the bytes received, before decryption, and
            // is the value charged to allSize.
            int cn = 0;
            int size = 0;
            MemoryStream ms = new MemoryStream();
            if( NoDecrypt )
            {
                FileStream stream = new FileStream( getStreamingKeyPath(storage), FileMode.Open );
                int bite = 0;
                while( ( bite = stream.ReadByte() ) != -1 )
                {
                    ms.WriteByte( (byte)bite );
                }
                size = (int)ms.Length;
                stream.Close();
            }
            else
            {
                // Requests chunk 0, 1, 2 and so on, and treats the first failed request as the end
                // of the data. An error is logged only when not even chunk 0 arrived.
                while(true)
                {
                    WWW www = new WWW( getStreamingURLPath(storage, cn++) );
                    yield return www;

                    if ( !string.IsNullOrEmpty( www.error ) )
                    {
                        if ( size == 0 )
                        {
                            Debug.Log( www.error );
                        }
                        break;
                    }

                    size += www.size;
                    ms.Write( www.bytes, 0, www.bytes.Length );
                }
            }

            if ( size > 0 )
            {
                byte[] data;
                if ( NoDecrypt )
                {
                    data = ms.ToArray();
                }
                else
                {
                    // The joined chunks are decrypted as one buffer, so the chunks must be joined
                    // in number order.
                    data = ANEncryption.Decrypt( ms.ToArray() );
                }

                StreamingData SD = new StreamingData();
                StreamingDatas[storage] = SD;

                SD.original = data;
                // A new entry starts with one reference, for the caller that asked for it. A
                // download that produced no bytes stores nothing.
                SD.count = 1;

                SD.noDelete = noDelete;
                SD.name = storage;
                SD.extension = extension;
                SD.size = size;
                SD.index = index;
                SD.file = file;
                StreamingData.allSize += size;
            }
        }

        /// <summary>
        /// ストリーミングデータを読み込む
        /// </summary>
        public static IEnumerator getStreamingPathData()
        {
            string path = string.Empty;
            // In the editor, with EditerNoDecryptResource set, resources come straight from the
            // project's ANovel/StreamingResource folder. The path map is built by scanning that
            // folder, and decryption is turned off for the rest of the session.
            if( Application.isEditor && ANSystemConfig.EditerNoDecryptResource )
            {
                int nc = Application.dataPath.LastIndexOf("/");
                string root = Application.dataPath.Substring( 0, nc ) + "/ANovel";

                if( Directory.Exists( root + "/StreamingResource/ANovel" ) )
                {
                    StreamingPathData = new Dictionary<string, string>();
                    ConvertData( string.Empty, StreamingPathData );
                }
                ANSystemConfig.StreamingPath = root + "/StreamingResource";
                NoDecrypt = true;
            }

            if( !NoDecrypt )
            {

                // The map is downloaded only when reading local files is not in use. If that
                // fails, StreamingPathData keeps its earlier value and the preload below is
                // skipped.
                yield return  main.StartCoroutine( setStreamingPath() );

            }

            if ( StreamingPathData != null )
            {
                if ( !NoDecrypt )
                {

                    // textdata.txt holds the text resources as one encrypted JSON object from name
                    // to text. Each becomes a noDelete entry with size 0, so it never counts
                    // toward the cache limit.
                    path = ANSystemConfig.StreamingPath + "/textdata.txt";

                    WWW data = new WWW(path);
                    yield return data ;

                    if ( string.IsNullOrEmpty( data.error ) )
                    {
                        string text = ANUtility.getFixText( ANEncryption.Decrypt( data.bytes ) );

                        Dictionary< string, string > dic = JsonMapper.ToObject< Dictionary< string, string > >( text );
                        foreach( KeyValuePair< string, string > kvp in dic )
                        {
                            StreamingData stream = new StreamingData();
                            StreamingDatas[ kvp.Key ] = stream;
                            stream.noDelete = true;
                            stream.size = 0;
                            stream.resouse = kvp.Value;
                        }
                    }

                }
                else
                {
                    foreach( KeyValuePair< string, string > kvp in StreamingPathData )
                    {
                        string extensions = Path.GetExtension( kvp.Value );
                        // With local files, only text-like resources are loaded up front, as
                        // noDelete entries with index -1. Everything else is loaded on demand.
                        if( extensions == ".txt" ||
                            extensions == ".tjs" ||
                            extensions == ".ks" ||
                            extensions == ".sli" ||
                            extensions == ".json" )
                        {
                            yield return  main.StartCoroutine( downloadData( kvp.Key, extensions, string.Empty, -1, true ) );
                        }
                    }
                }
            }
            Debug.Log("loaded StreamingData");

            // Initialization goes ahead even when the map or the text data failed to load.
            ANSystemConfig.StreamingInitialize = true;
            main.Initialize();

        }

        /// <summary>
        /// ストリーミングファイル名ファイルからストリーミングファイル名を取得
        /// </summary>
        static IEnumerator setStreamingPath()
        {
            // An empty StreamingPath falls back to the platform streaming assets folder.
            if ( ANSystemConfig.StreamingPath == string.Empty )
            {
                ANSystemConfig.StreamingPath = Application.streamingAssetsPath;
            }

            string path = ANSystemConfig.StreamingPath + "/path.txt";

            WWW data = new WWW( path );
            yield return data;
            if ( !string.IsNullOrEmpty( data.error ) )
            {
                if( !Application.isWebPlayer )
                {
                    ANSystemConfig.StreamingPath = "file:///" + ANSystemConfig.StreamingPath ;
                   path = "file:///" + path;
                }
                else
                {
                    ANSystemConfig.StreamingPath = ANSystemConfig.StreamingPath.Replace( "Raw", "StreamingAssets" );
                   path = path.Replace( "Raw", "StreamingAssets" );
                }

                data = new WWW( path  );
                yield return data;
            }

            if ( string.IsNullOrEmpty( data.error ) )
            {
                string json = ANUtility.getFixText( ANEncryption.Decrypt( data.bytes ) );
                StreamingPathData = JsonMapper.ToObject< Dictionary<string,string> >( json );
            }

        }

        /// <summary>
        /// Recursively maps each file under the folder to its path relative to
        /// StreamingResource/ANovel, keyed by file name without extension. Files with the same base
        /// name in different folders or with different extensions share one key, and the last one
        /// written wins.
        /// </summary>
        private static void ConvertData( string path, Dictionary<string,string> list )
        {
            int nc = Application.dataPath.LastIndexOf("/");
            string dir = Application.dataPath.Substring( 0, nc ) + "/ANovel/StreamingResource/ANovel" + path;

            foreach( string str in Directory.GetFiles( dir ) )
            {
                string key = Path.GetFileNameWithoutExtension( str );
                list[key] = path + "/" + key + Path.GetExtension( str );
            }

            foreach( string str in Directory.GetDirectories( dir ) )
            {
                // Backslashes are turned into forward slashes so the last path segment can be
                // found the same way on Windows.
                string p = str.Replace( @"\", "/" );
                int n = p.LastIndexOf( '/' );

                ConvertData( path + "/" + p.Substring( n + 1 ), list );
            }
        }




    }
}
