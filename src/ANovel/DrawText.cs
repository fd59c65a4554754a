using System.Collections.Generic;

namespace ANovel
{
    /// <summary>
    /// テキストを現在のメッセージレイヤーに一文字ずつ書くイベント
    /// 実行中のものがあればそちらに追加する、endFlagで残りを一度に書く
    /// </summary>
    public class DrawText : ANEvent
    {
        public static string addTagName = "text";
        //一文字の表示時間(ms)
        public static float charTime = 30;

        string text = string.Empty;
        int drawn;
        MessageLayer layer;

        public DrawText()
        {
            name = "text";
            skipTrigger = "SYS-CLICK";
        }

        public override void initialize( TAGData elm )
        {
            ANEvent evt = main.eventManager.containEvent( "text", "name" );
            if ( evt != null && evt != this )
            {
                ( evt as DrawText ).addText( elm["text"] );
                endFlag = true;
                return;
            }
            layer = main.current;
            addText( elm["text"] );
        }

        public void addText( string add )
        {
            text += add;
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
            while ( drawn < text.Length && drawn * charTime <= timer )
            {
                drawNext();
            }
            endFlag = drawn >= text.Length;
        }

        public override bool endCheck( float tick )
        {
            return false;
        }

        public override void end()
        {
            while ( drawn < text.Length )
            {
                drawNext();
            }
        }

        void drawNext()
        {
            char c = text[ drawn++ ];
            if ( c == '\n' )
            {
                layer.newLine();
            }
            else
            {
                layer.drawChar( c );
            }
        }

        public override void store( List<string> rl, StoreData dic )
        {
            standardStore( rl, dic );
            dic["text"] = text;
            dic["drawn"] = drawn;
            dic["layer"] = main.syslayers.messages.IndexOf( layer );
        }

        public override void restore( StoreData dic )
        {
            standardRestore( dic );
            text = dic.getString( "text" );
            drawn = dic.getInt( "drawn" );
            layer = main.syslayers.messages[ dic.getInt( "layer" ) ];
        }
    }
}
