/*
 * Places the characters of a text tag on a message layer when the tag runs and reveals them over
 * time. The first running text event owns the page: later text tags append into it and end at
 * once. Positions are fixed by layer.locate as characters are added; update reveals one character
 * per charTime ms, and end writes the rest. store and restore keep the character list, the reveal
 * count and the layer index, so a snapshot can resume mid-page.
 */
using System.Collections.Generic;

namespace ANovel
{
    /// <summary>
    /// テキストを現在のメッセージレイヤーに一文字ずつ書くイベント
    /// 文字の位置は追加した時に決まり(後のbackchar等はその次の文字から効く)、時間で順に表示する
    /// 実行中のものがあればそちらに追加する、endFlagで残りを一度に書く
    /// </summary>
    public class DrawText : ANEvent
    {
        public static string addTagName = "text";
        //一文字の表示時間(ms)
        public static float charTime = 30;

        //位置を決めた文字 行,桁,文字
        List<int[]> chars = new List<int[]>();
        /// <summary>
        /// Number of characters already put on the layer, which is also the index of the next one.
        /// </summary>
        int drawn;
        MessageLayer layer;

        public DrawText()
        {
            name = "text";
            // SYS-CLICK is the trigger the controller adds on each click.
            skipTrigger = "SYS-CLICK";
        }

        public override void initialize( TAGData elm )
        {
            ANEvent evt = main.eventManager.containEvent( "text", "name" );
            if ( evt != null && evt != this )
            {
                ( evt as DrawText ).addText( elm["text"] );
                // Merging keeps a single reveal timer for the page; this event ends immediately.
                endFlag = true;
                return;
            }
            layer = main.current;
            addText( elm["text"] );
        }

        public void addText( string add )
        {
            foreach ( char c in add )
            {
                if ( c == '\n' )
                {
                    layer.newLine();
                }
                else
                {
                    int[] pos = layer.locate( c );
                    // The character code is stored as an int beside row and column, so the list
                    // serializes as plain int arrays.
                    chars.Add( new int[] { pos[0], pos[1], c } );
                }
            }
            // Each newline starts a new log line: "ab\ncd" stores "ab", calls reline, then stores
            // "cd".
            string[] lines = add.Split( '\n' );
            for ( int i = 0; i < lines.Length; i++ )
            {
                if ( i > 0 )
                {
                    main.log.reline();
                }
                main.log.addStore( lines[i] );
            }
        }

        public override void update( float tick )
        {
            timer += tick;
            // At charTime 30, a timer of 95 ms reveals characters 0 to 3, since 3×30=90 ≤ 95 but
            // 4×30=120 > 95.
            while ( drawn < chars.Count && drawn * charTime <= timer )
            {
                drawNext();
            }
            endFlag = drawn >= chars.Count;
        }

        public override bool endCheck( float tick )
        {
            // Ending is left to the endFlag set in update.
            return false;
        }

        public override void end()
        {
            while ( drawn < chars.Count )
            {
                drawNext();
            }
        }

        void drawNext()
        {
            int[] c = chars[ drawn++ ];
            layer.putChar( c[0], c[1], (char)c[2] );
        }

        public override void store( List<string> rl, StoreData dic )
        {
            standardStore( rl, dic );
            dic["chars"] = LitJson.JsonMapper.ToJson( chars );
            dic["drawn"] = drawn;
            dic["layer"] = main.syslayers.messages.IndexOf( layer );
        }

        public override void restore( StoreData dic )
        {
            standardRestore( dic );
            chars = LitJson.JsonMapper.ToObject<List<int[]>>( dic.getString( "chars" ) );
            drawn = dic.getInt( "drawn" );
            layer = main.syslayers.messages[ dic.getInt( "layer" ) ];
        }
    }
}
