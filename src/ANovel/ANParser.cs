/*
 * Turns scenario files into lines, and lines into TAGData tags. load reads a file once through
 * ANStorage, removes carriage returns, splits at line feeds and caches the lines by file name.
 * parserLine walks a line and cuts out each bracketed tag whose closing bracket lies outside
 * quotes, then parses it into a tag name and attributes. Text between tags becomes text tags, [r]
 * becomes a newline inside the current text, and a [ with no closing bracket stays as plain text.
 */
using System.Collections.Generic;

namespace ANovel
{
    /// <summary>
    /// シナリオの解析クラス
    /// [タグ名 属性=値 ...]とその間のテキスト、[r]はテキストの改行
    /// </summary>
    public static class ANParser
    {
        /// <summary>
        /// ファイル名とその行
        /// </summary>
        public static Dictionary<string, string[]> data = new Dictionary<string, string[]>();

        /// <summary>
        /// シナリオを読み込んで行に分ける
        /// </summary>
        public static string[] load( string file )
        {
            // The first read of a file is kept for the rest of the run; later calls return the
            // cached lines.
            if ( !data.ContainsKey( file ) )
            {
                // Example: "a\r\nb\n" becomes "a", "b" and a last empty string.
                data[file] = ANStorage.getTextData( file ).Replace( "\r", string.Empty ).Split( '\n' );
            }
            return data[file];
        }

        /// <summary>
        /// 一行をタグに分ける、テキストはtag=textのtext属性
        /// </summary>
        public static TAGData[] parserLine( string line )
        {
            List<TAGData> list = new List<TAGData>();
            string text = string.Empty;
            int i = 0;
            while ( i < line.Length )
            {
                // Example: "Hi[r]you[wait time=100]" gives one text tag "Hi\nyou", then a tag wait
                // with time "100".
                int end = line[i] == '[' ? tagEnd( line, i ) : -1;
                if ( end == -1 )
                {
                    text += line[i++];
                    continue;
                }
                TAGData tag = parserTag( line.Substring( i + 1, end - i - 1 ) );
                i = end + 1;
                // [r] does not flush the text, so the text on both sides of it joins into one text
                // tag.
                if ( tag["tag"] == "r" )
                {
                    text += "\n";
                    continue;
                }
                // Text is flushed only when it is not empty, so tags in a row produce no empty
                // text tags.
                if ( text != string.Empty )
                {
                    list.Add( textTag( text ) );
                    text = string.Empty;
                }
                list.Add( tag );
            }
            if ( text != string.Empty )
            {
                list.Add( textTag( text ) );
            }
            return list.ToArray();
        }

        static TAGData textTag( string text )
        {
            TAGData tag = new TAGData();
            tag["tag"] = "text";
            tag["text"] = text;
            return tag;
        }

        //引用符の中の]は飛ばす、閉じていなければ-1
        static int tagEnd( string line, int start )
        {
            // Zero means outside quotes. Either quote character opens a quoted run, and only the
            // same character closes it. Example: in [a t="x]y"] the ] inside the quotes is
            // skipped.
            char quote = (char)0;
            for ( int i = start + 1; i < line.Length; i++ )
            {
                char c = line[i];
                if ( quote != 0 )
                {
                    if ( c == quote ) quote = (char)0;
                }
                else if ( c == '"' || c == '\'' )
                {
                    quote = c;
                }
                else if ( c == ']' )
                {
                    return i;
                }
            }
            return -1;
        }

        static TAGData parserTag( string body )
        {
            TAGData tag = new TAGData();
            List<string> words = new List<string>();
            string word = string.Empty;
            char quote = (char)0;
            foreach ( char c in body )
            {
                // Quote characters are dropped and whitespace inside quotes is kept. Example:
                // chara name="A B" show gives the words chara, name=A B and show.
                if ( quote != 0 )
                {
                    if ( c == quote ) quote = (char)0;
                    else word += c;
                }
                else if ( c == '"' || c == '\'' )
                {
                    quote = c;
                }
                else if ( char.IsWhiteSpace( c ) )
                {
                    if ( word != string.Empty ) words.Add( word );
                    word = string.Empty;
                }
                else
                {
                    word += c;
                }
            }
            if ( word != string.Empty ) words.Add( word );

            // An empty body, as in [], gives an empty tag name.
            tag["tag"] = words.Count > 0 ? words[0] : string.Empty;
            for ( int i = 1; i < words.Count; i++ )
            {
                // Splits at the first =, so a=b=c gives key a and value "b=c". A word without =
                // becomes a key with an empty value. Later keys overwrite earlier ones, including
                // an attribute named tag, which replaces the tag name.
                int n = words[i].IndexOf( '=' );
                if ( n == -1 )
                {
                    tag[ words[i] ] = string.Empty;
                }
                else
                {
                    tag[ words[i].Substring( 0, n ) ] = words[i].Substring( n + 1 );
                }
            }
            return tag;
        }
    }
}
