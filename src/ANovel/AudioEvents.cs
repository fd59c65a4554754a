/*
 * Two tag events act on the sound manager during initialize and set endFlag at once, so neither
 * holds the script. The bgm tag drives the single BGM player, and the se tag picks a channel by
 * buf or plays a one-shot. Both use volume 1 when none is given.
 */
namespace ANovel
{
    /// <summary>
    /// BGMの再生、停止、一時停止、再開
    /// [bgm storage=名前 loop=true volume=1] [bgm stop] [bgm pause] [bgm resume]
    /// </summary>
    public class BGMEvent : ANEvent
    {
        public static string addTagName = "bgm";

        public override void initialize( TAGData elm )
        {
            BGM bgm = main.sound.bgm;
            // Only the first matching key is acted on, so stop takes precedence over pause and
            // resume.
            if ( elm.ContainsKey( "stop" ) )
            {
                bgm.stop();
            }
            else if ( elm.ContainsKey( "pause" ) )
            {
                bgm.pause();
            }
            else if ( elm.ContainsKey( "resume" ) )
            {
                bgm.resume();
            }
            else
            {
                bool loop;
                float volume;
                elm.setBoolValue( "loop", out loop, true );
                elm.setFloatValue( "volume", out volume, 1 );
                // loop defaults to true here, but to false for SE.
                bgm.loop = loop;
                bgm.play( elm["storage"], volume );
            }
            endFlag = true;
        }
    }

    /// <summary>
    /// SEの再生と停止、bufでチャンネルを選ぶ、oneshotは終われば消える単発SE
    /// [se storage=名前 buf=0 loop=false volume=1] [se stop buf=0] [se storage=名前 oneshot volume=1]
    /// </summary>
    public class SEEvent : ANEvent
    {
        public static string addTagName = "se";

        public override void initialize( TAGData elm )
        {
            float volume;
            elm.setFloatValue( "volume", out volume, 1 );
            if ( elm.ContainsKey( "oneshot" ) )
            {
                main.sound.addOneShotSE( elm["storage"], volume );
            }
            else
            {
                int buf;
                elm.setIntValue( "buf", out buf, 0 );
                // buf indexes the channels created from seCount, which are 0 to 2 with the default
                // of 3.
                SE se = main.sound.se[ buf ];
                if ( elm.ContainsKey( "stop" ) )
                {
                    se.stop();
                }
                else
                {
                    bool loop;
                    elm.setBoolValue( "loop", out loop, false );
                    se.loop = loop;
                    se.play( elm["storage"], volume );
                }
            }
            endFlag = true;
        }
    }
}
