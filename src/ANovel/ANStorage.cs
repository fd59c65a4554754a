/*
 * Resolves a storage name to a resource object. It prefers entries in the streaming cache and
 * otherwise calls Resources.Load under each auto search path in the order they were added.
 * Streamed names handed out are recorded in useResouse so usetResouseCount can later release one
 * reference per name. getTextData and getBytesData turn the object into text or bytes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ANovel
{
    public class ANStorage
    {
        public static List<string> paths = new List<string>();
        public static List<string> useResouse = new List<string>();

        /// <summary>
        /// Runs before first use of the class. It records the data path and registers the root
        /// "ANovel/data/" search path.
        /// </summary>
        static ANStorage()
        {
            ANSystemConfig.exePath = Application.dataPath;
            addAutoPath( string.Empty );
        }

        /// <summary>
        /// ストリーミングデータ
        ///</summary>
        public static Dictionary< string, StreamingData > StreamingDatas
        {
            get
            {
                return ANDownloader.StreamingDatas;
            }
        }
        /// <summary>
        /// ストリーミングファイル名データ
        /// </summary>
        public static Dictionary<string,string> StreamingPathData
        {
            get
            {
                return ANDownloader.StreamingPathData;
            }
        }

        /// <summary>
        /// 自動検索パスを追加する
        /// </summary>
        public static void addAutoPath( string path )
        {
            paths.Add( "ANovel/data/" + path );
        }

        /// <summary>
        /// 自動検索パスを削除する
        /// </summary>
        public static void removeAutoPath( string path )
        {
            paths.Remove( "ANovel/data/" + path );
        }

        /// <summary>
        /// An empty or null name gives null. A streamed name is recorded once in useResouse,
        /// however many times it is fetched.
        /// </summary>
        public static object getResouse( string storage )
        {
            if ( string.IsNullOrEmpty( storage ) )
            {
                return null;
            }

            if ( StreamingDatas.ContainsKey( storage ) )
            {
                if ( !useResouse.Contains( storage ) )
                {
                    useResouse.Add( storage );
                }
                return StreamingDatas[storage].getResouse();

            }

            return localResouse( storage );
        }

        /// <summary>
        /// Takes back one cache reference for each distinct streamed name fetched since the last
        /// call, balancing the increments made by ANDownloader.addStreamingData. Then it clears the
        /// list.
        /// </summary>
        public static void usetResouseCount()
        {
            foreach( string str in useResouse )
            {
                 if ( StreamingDatas.ContainsKey( str ) )
                {
                    StreamingDatas[str].count --;
                }
            }
            useResouse.Clear();
        }

        /// <summary>
        /// ストレージからリソースを取得する
        /// </summary>
        public static object localResouse( string storage )
        {
            object result = null;

            // The first search path that yields a resource wins. For storage "bg1" with paths
            // "ANovel/data/" and "ANovel/data/sub", "ANovel/data/bg1" is tried first.
            foreach( string path in paths )
            {
                result = Resources.Load( path + storage );
                if ( result != null )
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// テキストデータを取得する
        /// </summary>
        public static string getTextData( string storage )
        {
            object obj = getResouse( storage );
            string result = string.Empty;
            if ( obj == null ){
                Debug.Log(storage);
                return result;
            }
            // Takes either a plain string from the streaming cache or a TextAsset. Any other type
            // gives an empty string.
            if ( obj.GetType() == typeof( string ) )
            {
                 result = (string)obj;
            }
            else if ( obj.GetType() == typeof( TextAsset ) )
            {
                 result = (obj as TextAsset).text;
            }

            return result;
        }

        /// <summary>
        /// バイトデータを取得する
        /// </summary>
        public static byte[] getBytesData( string storage )
        {
            object obj = getResouse( storage );
            // A TextAsset gives its bytes. Anything else is cast to byte[], so null stays null.
            if ( obj != null && obj.GetType() ==  typeof( TextAsset ) )
            {
                 return (obj as TextAsset).bytes ;
            }
            else
            {
                 return (byte[])obj ;
            }
        }

    }
}
