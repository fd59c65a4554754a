/*
 * Builds a backlog of displayed text. addStore and reline append to the current line, nextPage
 * moves a non-empty line into data, and store and restore save it as JSON and load it back.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace ANovel
{
    public class ANHistory
    {
        public string curentLine;
        public List<string> data = new List< string >();

        public ANovelController main
        {
            get
            {
                return ANovelController.main;
            }
        }

        public void reline()
        {
            // Line breaks are kept as a literal "[r]" inside the stored text.
            curentLine = curentLine + "[r]";
        }

        public void addStore( string text )
        {
            curentLine = curentLine + text;
        }

        public virtual void nextPage()
        {
            if ( !string.IsNullOrEmpty( curentLine ) )
            {
               data.Add( curentLine );
               curentLine = string.Empty;
            }

        }

        /// <summary>
        /// The rl argument is not read; only data is serialized.
        /// </summary>
        public virtual string store( List< string > rl )
        {
           return JsonMapper.ToJson( data );
        }

        public virtual void restore( List<string> dic )
        {
            // Keeps the given list itself, so later nextPage calls add to the caller's list.
            data = dic;
        }

    }
}
