/*
 * Holds one streamed file as raw bytes in original. On the first getResouse call, a resource is
 * built from them by extension and cached in resouse. Images become a Texture2D, wav becomes an
 * AudioClip through a small RIFF chunk reader, listed text types go through ANUtility.getFixText,
 * and anything else stays as the bytes.
 */
using System;
using UnityEngine;

namespace ANovel
{
    /// <summary>
    /// ストリーミングで取得したデータ、使用数(count)が0なら削除できる
    /// </summary>
    public class StreamingData
    {
        //保持しているデータの総量(byte)
        public static float allSize = 0;

        public int count;
        public int size;
        public bool noDelete;
        public byte[] original;
        public string name;
        public string extension;
        public string file;
        public int index;
        //テキストデータ、または作成済みのリソース
        public object resouse;

        public object getResouse()
        {
            // Built once; later calls return the cached object. With no bytes, whatever is already
            // in resouse is returned.
            if ( resouse == null && original != null )
            {
                resouse = creatResouse();
            }
            return resouse;
        }

        /// <summary>
        /// 復号済みのデータから拡張子に合わせたリソースを作る
        /// </summary>
        object creatResouse()
        {
            // Compared in lower case with the dot, so .PNG matches.
            switch ( extension.ToLower() )
            {
                case ".png":
                case ".jpg":
                    // LoadImage replaces the initial 2x2 size with the image's own.
                    Texture2D tex = new Texture2D( 2, 2 );
                    tex.LoadImage( original );
                    tex.name = name;
                    return tex;
                case ".wav":
                    return creatAudioClip();
                case ".txt":
                case ".tjs":
                case ".ks":
                case ".sli":
                case ".json":
                    return ANUtility.getFixText( original );
            }
            return original;
        }

        /// <summary>
        /// PCM16のwavからAudioClipを作る
        /// </summary>
        AudioClip creatAudioClip()
        {
            // These defaults hold if no fmt chunk comes before data. Position 12 skips the RIFF
            // header.
            int channels = 1, frequency = 44100, pos = 12;
            while ( pos + 8 <= original.Length )
            {
                string id = System.Text.Encoding.ASCII.GetString( original, pos, 4 );
                int length = BitConverter.ToInt32( original, pos + 4 );
                if ( id == "fmt " )
                {
                    // The channel count sits 10 bytes and the sample rate 12 bytes from the chunk
                    // start.
                    channels = BitConverter.ToInt16( original, pos + 10 );
                    frequency = BitConverter.ToInt32( original, pos + 12 );
                }
                else if ( id == "data" )
                {
                    //途中で切れたデータはあるだけ使う
                    int samples = Math.Min( length, original.Length - pos - 8 ) / 2 / channels;
                    // For example, data length 8000 in stereo gives 2000 frames and 4000 floats;
                    // dividing each 16-bit sample by 32768 maps it into -1..1.
                    float[] data = new float[ samples * channels ];
                    for ( int i = 0; i < data.Length; i++ )
                    {
                        data[i] = BitConverter.ToInt16( original, pos + 8 + i * 2 ) / 32768f;
                    }
                    AudioClip clip = AudioClip.Create( name, samples, channels, frequency, false );
                    clip.SetData( data, 0 );
                    return clip;
                }
                // Chunks are padded to even length, so an odd length skips one extra byte.
                pos += 8 + length + length % 2;
            }
            // null when no data chunk is found.
            return null;
        }
    }
}
