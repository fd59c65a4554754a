/*
 * Parses the line-based .sli text into AudioLink and AudioLabel entries. Each line that starts
 * with Link or Label is read as key=value pairs ended by semicolons.
 */
using System;
using System.Collections.Generic;

namespace ANovel
{
    /// <summary>
    /// オーディオステート用リンクとラベルのデータを記録したファイルの解析クラス
    /// </summary>
    public static class AudioOptionParser
    {
        public static void ReadFile( string data, List<AudioLink> link, List<AudioLabel> label )
        {
            string[] s = data.Replace( "\r", string.Empty ).Split("\n"[0]);

            foreach ( string line in s )
            {
                // Blank lines, lines shorter than four characters and lines starting with '#' are
                // skipped. Lines starting with neither keyword are ignored.
                if ( line == null || line.Length < 4 || line[0] == '#' )
                {
                    continue;
                }

                if ( line.Substring( 0, 4 ) == "Link" )
                {
                    link.Add( getLinkData( line ) );
                }
                else if ( line.Length > 4 && line.Substring( 0, 5 ) == "Label"  )
                {
                    label.Add( getLabelData( line ) );
                }
            }
        }

        static AudioLink getLinkData( string line )
        {
            AudioLink data = new AudioLink();
            // A missing or malformed value leaves the field at 0 or false, since TryParse sets its
            // output to the default on failure.
            long.TryParse( getParam( line, "From" ), out data.From );
            long.TryParse( getParam( line, "To" ), out data.To );
            bool.TryParse( getParam( line, "Smooth" ), out data.Smooth );

            data.Condition =  getParam( line, "Condition" );

            int.TryParse( getParam( line, "RefValue" ), out data.RefValue );
            int.TryParse( getParam( line, "CondVar" ), out data.CondVar );

            return data;
        }

        static AudioLabel getLabelData( string line )
        {
            AudioLabel data = new AudioLabel();
            long.TryParse( getParam( line, "Position" ), out data.Position );
            data.Name = getParam( line, "Name" );

            data.on = false;

            return data;
        }

        /// <summary>
        /// Finds the first occurrence of key in the line, then reads from the next '=' up to ';' or
        /// the end of the line. For "Link From=100;To=50;", "To" gives "50". With no '=' after the
        /// key, IndexOf gives -1, n starts at 0, and the result is empty.
        /// </summary>
        static string getParam( string line, string key )
        {
            string o = string.Empty;
            if ( line.IndexOf( key ) != -1 )
            {
                for( int n = line.IndexOf( "=", line.IndexOf( key ) ) + 1 ; n > 0 && n < line.Length && line[n] != ';' ; n++ )
                {
                    o += line[ n ];
                }
            }

            return o;

        }
    }
}
