/*
 * Plays one audio clip per component and turns the clip's playback position into script events.
 * open loads a clip through ANStorage and fills the link and label lists from a companion .sli
 * text parsed by AudioOptionParser. It caches that text per key in a dictionary shared by every
 * instance. While the clip plays, Update checks each label, which raises a named trigger or, for
 * names starting with ':', edits the 16-entry flags array. It also checks each link, which moves
 * the playhead when its flag condition holds. Each change of state is sent to the event manager as
 * a trigger built from TriggerName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace ANovel
{
    public class ANAudio : MonoBehaviour
    {
        public AudioSource audioSource ;
        public AudioClip clip;
        /// <summary>
        /// Tracks the logical state separately from audioSource.isPlaying. Update relies on this: a
        /// source that has stopped while STATE is still PLAY is taken as the natural end of the
        /// clip.
        /// </summary>
        public MODE STATE;
        /// <summary>
        /// Jump points read from the .sli file. They are cleared by open and stop, so each clip
        /// starts with only its own links.
        /// </summary>
        private List< AudioLink > link = new List< AudioLink >();
        private List< AudioLabel > label = new List< AudioLabel > ();

        /// <summary>
        /// Scratch counters that label commands write and link conditions read. Every index used in
        /// a .sli file must be between 0 and 15. open resets them for each clip.
        /// </summary>
        public int[] flags = new int[ 16 ];
        /// <summary>
        /// Forms the trigger names, for example "SYS-AUDIOPLAY" and "SYS-AUDIOSTOP" with the
        /// default value, so several players can raise separate events.
        /// </summary>
        public string TriggerName = "AUDIO";
        private float volume_t = 1 ;
        public bool loop
        {
            get{ return audioSource.loop ;}
            set{ audioSource.loop = value ;}
        }

        /// <summary>
        /// Static, so a .sli text read once for a storage key is reused by every ANAudio instance
        /// that opens the same key later.
        /// </summary>
        private static Dictionary< string, string > options = new Dictionary<string,string>() ;

        public ANovelController main
        {
            get
            {
                return ANovelController.main;
            }
        }

        public enum MODE
        {
            PLAY = 0,
            STOP,
            PAUSE,
            STAND
        }

        /// <summary>
        /// Creates its own AudioSource at startup. Every other member uses audioSource, so it has
        /// no value before Awake runs.
        /// </summary>
        void Awake ()
        {
            STATE = MODE.STOP;
            flagReset();

            audioSource  = gameObject.AddComponent<AudioSource>( );
            audioSource.loop = false;
        }

        /// <summary>
        /// Each label and link fires at most once per pass of the playhead. on is set when the
        /// sample position moves past the point and is cleared again when the position is back at
        /// or before it. Example: a link with From 1000 and To 200 jumps back to sample 200, which
        /// re-arms any label placed between them.
        /// </summary>
        void Update ()
        {
            if ( audioSource != null && audioSource.isPlaying )
            {
                foreach( AudioLabel label1 in this.label )
                {
                    // Whether or not the label's check passes, on is set, so a ':' command label
                    // changes its flag only once per pass.
                    if ( !label1.on && label1.Position < audioSource.timeSamples )
                    {
                        if (label1.check( this ) )
                        {
                            main.eventManager.addTrigger( label1.Name );
                        }
                        label1.on = true;
                    }
                    else if ( label1.Position >= audioSource.timeSamples )
                    {
                        // Re-arms the label once the playhead is at or before its position, for
                        // example after a link jump or a restart.
                        label1.on = false;
                    }
                }

                foreach( AudioLink link in this.link )
                {
                    if ( !link.on && link.From < audioSource.timeSamples )
                    {
                        if( link.check( this ) )
                        {
                            // timeSamples is an int, so the long value in To is narrowed here.
                            audioSource.timeSamples = (int)link.To;

                        }

                        link.on = true;
                    }
                    else if ( link.From >= audioSource.timeSamples )
                    {
                        link.on = false;
                    }
                }

                // The volume is applied every frame while playing. A mute setting therefore takes
                // effect at once, and volume set through the property reaches the source on the
                // next frame.
                if ( ANSystemConfig.mute )
                {
                    audioSource.volume = 0;
                }
                else
                {
                    setVolume();
                }
            }
            else if ( audioSource != null &&  !audioSource.isPlaying && STATE == MODE.PLAY )
            {
                // Reached when the clip ends on its own. A paused clip does not come here because
                // pause changes STATE first.
                STATE = MODE.STOP;
                main.eventManager.addTrigger( "SYS-"+TriggerName+"STOP" );
            }
        }

        /// <summary>
        /// Virtual so a subclass can scale the output, for example by a global setting, before it
        /// is written to the source.
        /// </summary>
        public virtual void setVolume()
        {
            audioSource.volume = volume;
        }

        public void flagReset(){
            for( int i =0; i< flags.Length; i++ )
            {
                flags[i] = 0;
            }
        }

        /// <summary>
        /// The volume is set to 0 before Play, and Update raises it to the volume value on the next
        /// frame. A failed open stops whatever was playing and raises no trigger.
        /// </summary>
        public virtual void play( string storage )
        {
            if ( open ( storage ) )
            {
                audioSource.volume = 0;
                main.eventManager.addTrigger( "SYS-"+TriggerName+"PLAY" );
                audioSource.Play();
                STATE = MODE.PLAY;
            }
            else
            {
                audioSource.Stop();
                STATE = MODE.STOP;
            }
        }

        /// <summary>
        /// Does nothing unless the state is PLAY, so a repeated call raises no second PAUSE
        /// trigger.
        /// </summary>
        public virtual void pause()
        {
            if ( STATE == MODE.PLAY )
            {
                audioSource.Pause();
                main.eventManager.addTrigger( "SYS-"+TriggerName+"PAUSE" );
                STATE = MODE.PAUSE;
            }

        }

        /// <summary>
        /// Does nothing unless the state is PAUSE, which pause sets.
        /// </summary>
        public virtual void resume()
        {
            if ( STATE == MODE.PAUSE )
            {
                audioSource.UnPause();
                main.eventManager.addTrigger( "SYS-"+TriggerName+"RESUME" );
                 STATE = MODE.PLAY;
            }
        }

        /// <summary>
        /// Always raises the STOP trigger, even when nothing was playing.
        /// </summary>
        public virtual void stop()
        {
            link.Clear();
            label.Clear();

            audioSource.Stop();
            STATE = MODE.STOP;
            main.eventManager.addTrigger( "SYS-"+TriggerName+"STOP" );
        }

        /// <summary>
        /// Returns false when the key does not resolve to an AudioClip. The flags, links and labels
        /// are cleared before the load, so a failed open leaves them empty.
        /// </summary>
        public virtual bool open( string key )
        {
            flagReset();
            link.Clear();
            label.Clear();
            // clip and audioSource.clip are set to the same loaded object. The cast gives null for
            // a resource that is not an AudioClip.
            clip = audioSource.clip = ANStorage.getResouse( key ) as AudioClip;
            if ( audioSource.clip != null )
            {
                STATE = MODE.STAND;
                // A cached text is parsed again into the new lists, so each open gets new link and
                // label objects.
                if ( options.ContainsKey( key ) )
                {
                    AudioOptionParser.ReadFile( options[ key ], link, label );
                }
                else
                {
                    // Looks for the option file by appending an extension and ".sli" to the key,
                    // trying .ogg, then .wav, then .mp3. For the key "bgm01" the first name tried
                    // is "bgm01.ogg.sli". The first one found is used.
                    string[] ext = new string[]{ ".ogg", ".wav", ".mp3" };
                    foreach ( string e in  ext )
                    {
                        object obj = ANStorage.getResouse( key + e + ".sli" );
                        if ( obj != null )
                        {
                            string text;
                            if ( obj.GetType() == typeof( string ) )
                            {
                                text = (string)obj;
                            }
                            else
                            {
                                text = (obj as TextAsset).text ;
                            }

                            AudioOptionParser.ReadFile( text, link, label );
                            // Only a found file is cached. For a key with no .sli file, later
                            // opens search again.
                            options[ key ] = text;
                            break;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// ボリュームの大きさです
        /// </summary>
        public float volume
        {
            get
            {
                return volume_t ;
            }
            // Clamps the value into the 0 to 1 range: 1.5 is stored as 1 and -0.2 as 0.
            set
            {
                if (value < 0)
                {
                    volume_t = 0;
                }
                else if ( value > 1)
                {
                    volume_t = 1;
                }
                else
                {
                    volume_t = value;
                }
            }

        }

    }

    /// <summary>
    /// ラベルデータ
    /// </summary>
    public class AudioLabel
    {
        /// <summary>
        /// ポジション
        /// </summary>
        public long Position;
        /// <summary>
        /// ラベル名
        /// </summary>
        public string Name;

        /// <summary>
        /// Set once the playhead has passed Position. Update uses it to stop the label firing on
        /// every frame.
        /// </summary>
        public bool on;

        /// <summary>
        /// Returns true when Update should raise Name as a trigger. A name starting with ':' is
        /// instead read as a flag command such as ":f[3]++" or ":f[3] += 2", and the method returns
        /// false.
        /// </summary>
        public bool check( ANAudio par )
        {
            if ( Name[0] == ':' )
            {
                int n = Name.IndexOf("[");
                string type = string.Empty;
                string ope = string.Empty;
                string d2 = string.Empty;
                int d = 0;

                // Copies the characters between the first '[' and the next ']' into type, the flag
                // index. For ":f[3] += 2", type is "3".
                n++;
                for( ; Name[n] != ']' ; n++ )
                {
                    type += Name[ n ];
                }
                // Collects the operator characters '=', '+' and '-' from the rest of the name. It
                // stops at the first space after an operator has been found, so "+=" in ":f[3] +=
                // 2" ends at the space before "2".
                for( ; Name.Length > n ; n++ )
                {
                    char c = Name[ n ];
                    if ( ope != string.Empty && c == ' ' )
                    {
                        break;
                    }

                    if ( "=+-".Contains(c + string.Empty ) )
                    {
                        ope += c;
                    }
                }

                // Only the assignment forms take an operand. "++" and "--" skip this and change
                // the flag by one.
                if ( ope == "+=" || ope == "-=" || ope== "="  )
                {
                    // A bracketed operand names another flag: ":f[3] = [5]" copies flags[5] into
                    // flags[3].
                    if ( Name.IndexOf( "[", n ) != -1 )
                    {
                        n = Name.IndexOf( "[", n ) + 1;
                        for( ; Name[n] != ']' ; n++ )
                        {
                            d2 += Name[ n ];
                        }
                        d = par.flags[ int.Parse( d2 ) ];
                    }
                    else
                    {
                        // Otherwise it reads a literal number from where the operator scan
                        // stopped, ending at the first non-digit after something has been
                        // collected. For ":f[3] += 2" d2 becomes " 2", which int.Parse accepts as
                        // 2.
                        for( ; Name.Length > n ; n++ )
                        {
                            char c = Name[ n ];
                            if ( d2 != string.Empty && !"0123456789".Contains( c + string.Empty ) )
                            {
                                break;
                            }
                            d2 += c;
                        }
                        d = int.Parse( d2 );
                    }
                }

                // An operator string that matches none of these cases leaves the flags unchanged.
                switch ( ope )
                {
                    case "++":
                        par.flags[ int.Parse(type) ] ++;
                        break;
                    case "--":
                        par.flags[ int.Parse(type) ] --;
                        break;
                    case "+=":
                        par.flags[ int.Parse(type) ] += d;
                        break;
                    case "-=":
                        par.flags[ int.Parse(type) ] -= d;
                        break;
                    case "=":
                        par.flags[ int.Parse(type) ]  = d;
                        break;

                }
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// リンクデータ
    /// </summary>
    public class AudioLink
    {
        /// <summary>
        /// 開始ポジション
        /// </summary>
        public long From;
        /// <summary>
        /// 終了ポジション
        /// </summary>
        public long To;

        public bool Smooth;

        /// <summary>
        /// Comparison code read from the .sli file. When the key is missing it is an empty string,
        /// which matches no case, so check returns false and the link never jumps.
        /// </summary>
        public string Condition;

        public int RefValue;

        public int CondVar;

        public bool on;

        /// <summary>
        /// Returns whether the link should move the playhead. "no" always passes. The other codes
        /// compare flags[RefValue] with flags[CondVar], so both fields are flag indexes. For
        /// example, "gt" with flags[2] = 5 and flags[7] = 3, RefValue 2 and CondVar 7, passes.
        /// </summary>
        public bool check( ANAudio par )
        {
            bool result = false;

            switch ( Condition )
            {
                case "no" :
                    result = true;
                    break;
                case "eq" :
                    result = par.flags[ RefValue ] == par.flags[ CondVar ];
                    break;
                case "ne" :
                    result = par.flags[ RefValue ] != par.flags[ CondVar ];
                    break;
                case "gt" :
                    result = par.flags[ RefValue ] > par.flags[ CondVar ];
                    break;
                case "ge" :
                    result = par.flags[ RefValue ] >= par.flags[ CondVar ];
                    break;
                case "lt" :
                    result = par.flags[ RefValue ] < par.flags[ CondVar ];
                    break;
                case "le" :
                    result = par.flags[ RefValue ] <= par.flags[ CondVar ];
                    break;

            }

            return result;
        }


    }


}
