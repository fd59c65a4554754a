/*
 * Lays text out one character at a time on a GraphicLayer. locate turns the pixel drawing position
 * into a row and column and advances it. putChar writes the character into a list of line strings
 * at that cell, and the joined lines are shown through a child UI Text. SysLayerManager creates
 * four such layers in Awake and saves and restores them in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace ANovel
{
    /// <summary>
    /// メッセージレイヤー、文字をdrawPosX,drawPosYの位置に一文字ずつ書く
    /// 一文字の幅はfont.height+pitch
    /// </summary>
    public class MessageLayer : GraphicLayer
    {
        public ANFont defaultFont = new ANFont();
        public int defaultLineSpacing;
        //文字の余白 左,上,右,下
        public Vector4 margin;
        public float defaultOpacity = 255;
        public float drawPosX;
        public float drawPosY;
        public float pitch;
        public Text text;
        /// <summary>
        /// One string per row, one character per column cell; gaps are padded with spaces.
        /// </summary>
        List<string> lines = new List<string>();

        public override void Awake()
        {
            base.Awake();
            GameObject obj = new GameObject( "text" );
            obj.AddComponent<RectTransform>();
            obj.transform.SetParent( transform );
            text = obj.AddComponent<Text>();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
            // Rechecked every frame; the text shows only while both the layer and its image are
            // visible.
            text.enabled = visible && image.visible;
        }

        public void textClear()
        {
            lines.Clear();
            text.text = string.Empty;
            // font is reset from defaultFont, which itself is left unchanged.
            font.face = defaultFont.face;
            font.height = defaultFont.height;
            font.shadow = defaultFont.shadow;
            drawPosX = margin.x;
            drawPosY = margin.y;
        }

        public void newLine()
        {
            drawPosX = margin.x;
            // Row height is font.height plus defaultLineSpacing, the same divisor locate uses to
            // turn drawPosY into a row.
            drawPosY += font.height + defaultLineSpacing;
        }

        /// <summary>
        /// 一文字分の位置(行,桁)を決めてdrawPosXを進める
        /// 右端で折り返す(禁則: 行頭禁則文字はぶら下げ、行末禁則文字は次の行へ)
        /// </summary>
        public int[] locate( char c )
        {
            float step = font.height + pitch;
            float right = width - margin.z;
            drawPosX = Mathf.Max( drawPosX, margin.x );
            // Wrapping is needed when the next cell would pass width minus the right margin.
            bool wrap = drawPosX + step > right;
            if ( ANUtility.wwFollowing.IndexOf( c ) != -1 )
            {
                wrap = false;
            }
            else if ( ANUtility.wwLeading.IndexOf( c ) != -1 && drawPosX + step * 2 > right )
            {
                wrap = true;
            }
            // No new line at the left margin, so a character wider than the line is placed there
            // anyway.
            if ( wrap && drawPosX > margin.x )
            {
                newLine();
            }
            // Row and column come from rounding the pixel offsets. For example, drawPosX at
            // margin.x + 44 with step 22 gives column 2.
            int[] pos = { (int)Mathf.Round( ( drawPosY - margin.y ) / ( font.height + defaultLineSpacing ) ),
                          (int)Mathf.Round( ( drawPosX - margin.x ) / step ) };
            drawPosX += step;
            return pos;
        }

        /// <summary>
        /// 決めた位置に文字を書く、同じ位置の文字は上書きされる
        /// </summary>
        public void putChar( int row, int col, char c )
        {
            // Missing rows are added as empty strings, so writing to row 3 of an empty list
            // creates rows 0 to 3.
            while ( lines.Count <= row )
            {
                lines.Add( string.Empty );
            }
            // PadRight makes sure column col exists; that one character is replaced, and any text
            // after it is kept.
            string line = lines[row].PadRight( col + 1 );
            lines[row] = line.Substring( 0, col ) + c + line.Substring( col + 1 );
            // The whole Text string is rebuilt for every character.
            text.text = string.Join( "\n", lines.ToArray() );
        }

        public void drawChar( char c )
        {
            int[] pos = locate( c );
            putChar( pos[0], pos[1], c );
        }

        public override void store( List<string> rl, StoreData dic )
        {
            base.store( rl, dic );
            dic["lines"] = JsonMapper.ToJson( lines );
            dic["drawPosX"] = (double)drawPosX;
            dic["drawPosY"] = (double)drawPosY;
            dic["font"] = JsonMapper.ToJson( defaultFont );
            dic["defaultLineSpacing"] = defaultLineSpacing;
            // margin, pitch and defaultOpacity share one array, which restore reads back by
            // position 0 to 5.
            dic["margin"] = JsonMapper.ToJson( new double[] { margin.x, margin.y, margin.z, margin.w, pitch, defaultOpacity } );
        }

        public override void restore( StoreData dic )
        {
            base.restore( dic );
            defaultFont = JsonMapper.ToObject<ANFont>( dic.getString( "font" ) );
            defaultLineSpacing = dic.getInt( "defaultLineSpacing" );
            double[] m = JsonMapper.ToObject<double[]>( dic.getString( "margin" ) );
            margin = new Vector4( (float)m[0], (float)m[1], (float)m[2], (float)m[3] );
            pitch = (float)m[4];
            defaultOpacity = (float)m[5];
            // textClear runs after defaultFont is restored, so the font is reset to the saved
            // default. Its cleared lines and position are then replaced by the saved ones.
            textClear();
            lines = ANUtility.getJsonList( dic.getString( "lines" ) );
            text.text = string.Join( "\n", lines.ToArray() );
            drawPosX = dic.getFloat( "drawPosX" );
            drawPosY = dic.getFloat( "drawPosY" );
        }
    }

    /// <summary>
    /// システムレイヤー、メッセージレイヤー4枚
    /// 0:メイン 1:サブ 2:名前 3:画面全体の上
    /// </summary>
    public class SysLayerManager : ANLayerManager
    {
        public List<MessageLayer> messages = new List<MessageLayer>();

        public void Awake()
        {
            // Creation order fixes indexes 0 to 3, which store and restore rely on.
            foreach ( string name in new string[] { "message0", "message1", "name", "over" } )
            {
                MessageLayer layer = ANLayer.creatLayer<MessageLayer>( gameObject, name, false );
                layer.textClear();
                messages.Add( layer );
            }
        }

        public override string store( List<string> rl )
        {
            List<string> list = new List<string>();
            foreach ( MessageLayer layer in messages )
            {
                list.Add( layer.getStoreData( rl ) );
            }
            return JsonMapper.ToJson( list );
        }

        public override void restore( List<string> dic )
        {
            for ( int i = 0; i < messages.Count; i++ )
            {
                // Matched by position, so dic needs at least as many entries as messages, as store
                // writes.
                messages[i].restore( ANUtility.getJsonStoreData( dic[i] ) );
            }
        }
    }
}
