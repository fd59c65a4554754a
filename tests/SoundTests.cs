/*
 * Plays scenarios through TestGame and checks the audio sources' lines in the host's picture,
 * along with the triggers a Recorder collects from the event manager. Each test starts a game, may
 * register a Recorder, then runs or clicks frames and compares a "Main Camera[n]" line. In the
 * expected positions, each frame advances playback by 133 samples. splash and
 * titleLoopsAndScenarioRuns carry the shared splash-then-title path for the two splash tests.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ANovel;
using Xunit;

public class SoundTests
{
    // Keeps every trigger the event manager hands out.
    class Recorder : ANEvent
    {
        /// <summary>
        /// Holds triggers in the order they arrive, including ones unrelated to sound, so tests
        /// filter with FindAll.
        /// </summary>
        public List<string> got = new List<string>();

        public override void trigger(string trigger)
        {
            got.Add(trigger);
        }

        public override bool endCheck(float tick)
        {
            return false;
        }
    }

    static Recorder record(TestGame game)
    {
        Recorder r = new Recorder();
        // The Recorder is registered only after the game has started, so it sees only triggers
        // handed out from this point on.
        game.main.eventManager.addEvent(r);
        return r;
    }

    // Starts the controller without clicking; the splash reaches its fourth image at about frame 165.
    static TestGame splash()
    {
        TestGame game = new TestGame();
        game.write("first.ks", "[init_message]\n[disp_message]\nHello\n");
        new GameObject("ANovel").AddComponent<ANovelController>();
        // There is no click here, so 250 frames let the splash reach the image where it waits.
        game.run(250);
        // Shows the splash is still up and fading from splash_2 to splash_3, so it has not ended.
        Assert.Equal("Splash tex=tex:splash_2,FadeTex:splash_3 pos=(0,0) size=(1280,720) rot=0 opacity=255 Trans=0", game.line("Splash"));
        return game;
    }

    static int pos(string line)
    {
        // The two separators split the line into three parts, and part 1 is the number between
        // them, e.g. "clip=title pos=1234/32000 volume=1" gives "1234".
        return int.Parse(line.Split(new[] { "pos=", "/" }, 3, System.StringSplitOptions.None)[1]);
    }

    // 300 frames of 133 samples pass the end of title's 32000: it wraps and plays on.
    static void titleLoopsAndScenarioRuns(TestGame game)
    {
        Assert.True(ANSystemConfig.SplashEnd);
        Assert.Null(game.line("Splash"));
        // The title's position is read once the splash has ended, because where it starts depends
        // on how long the splash took.
        int start = pos(game.line("Main Camera[0] clip=title"));
        game.run(300);
        Assert.Contains("| Hello", game.picture);
        // 300 * 133 = 39900 is more than one length, so a start of 0 gives 39900 % 32000 = 7900,
        // and the clip still reports loop playing.
        Assert.Equal("Main Camera[0] clip=title pos=" + (start + 300 * 133) % 32000 + "/32000 volume=1 loop playing", game.line("Main Camera[0]"));
    }

    [Fact]
    public void SplashWaitsAtItsFourthImageForAClickThenTheTitleMusicLoops()
    {
        TestGame game = splash();
        // One click at the wait, then 100 frames, is enough for the splash to end.
        game.click(100);
        titleLoopsAndScenarioRuns(game);
    }

    [Fact]
    public void SplashWaitsThreeSecondsWithoutAClick()
    {
        TestGame game = splash();
        game.run(100);
        // At frame 350 with no click, the splash still shows the same fade.
        Assert.Contains("splash_2,FadeTex:splash_3", game.line("Splash"));
        // Another 100 frames end the wait without any click.
        game.run(100);
        titleLoopsAndScenarioRuns(game);
    }

    [Fact]
    public void BgmLinkLoopsBackAndItsLabelSendsItsTrigger()
    {
        TestGame game = new TestGame().start("[bgm storage=bgm_1 volume=0.8]\n");
        Recorder r = record(game);
        game.run(140);
        Assert.Equal("Main Camera[0] clip=bgm_1 pos=18886/24000 volume=0.8 loop playing", game.line("Main Camera[0]"));
        // In the first 140 frames, the label at 8000 has been crossed exactly once.
        Assert.Single(r.got.FindAll(t => t == "BGM1-LABEL"));
        // past From=20000 it goes back to To=4000, and passes the label at 8000 again
        game.run(60);
        Assert.Equal("Main Camera[0] clip=bgm_1 pos=10783/24000 volume=0.8 loop playing", game.line("Main Camera[0]"));
        // The second pass over 8000 brings the count to 2.
        Assert.Equal(2, r.got.FindAll(t => t == "BGM1-LABEL").Count);
    }

    [Fact]
    public void BgmPausesResumesAndStops()
    {
        TestGame game = new TestGame().start("[init_message][disp_message]\n[bgm storage=bgm_1]one\n[bgm pause]two\n[bgm resume]three\n[bgm stop]four\n");
        Recorder r = record(game);
        game.run(60);
        game.click(30);
        // After "one" is clicked through, bgm pause has run; the line is kept for comparison.
        string paused = game.line("Main Camera[0]");
        Assert.EndsWith("volume=1 loop paused", paused);
        game.run(30);
        // While paused, 30 frames leave the whole line unchanged, position included.
        Assert.Equal(paused, game.line("Main Camera[0]"));
        game.click(30);
        // Resume continues from the paused position: 30 frames add exactly 30 * 133 = 3990
        // samples.
        Assert.Equal("Main Camera[0] clip=bgm_1 pos=" + (pos(paused) + 30 * 133) + "/24000 volume=1 loop playing", game.line("Main Camera[0]"));
        game.click(2);
        // Stop rewinds to 0 but keeps the clip and the loop flag.
        Assert.Equal("Main Camera[0] clip=bgm_1 pos=0/24000 volume=1 loop stopped", game.line("Main Camera[0]"));
        // Each bgm command sends its own SYS-BGM trigger, in the order the commands run.
        Assert.Equal(new[] { "SYS-BGMPLAY", "SYS-BGMPAUSE", "SYS-BGMRESUME", "SYS-BGMSTOP" }, r.got.FindAll(t => t.StartsWith("SYS-BGM")));
    }

    [Fact]
    public void SeChannelPlaysAndStopsAndAFinishedOneShotIsRemoved()
    {
        TestGame game = new TestGame().start("[se storage=se_1 buf=1 loop=true volume=0.5][se storage=se_2 oneshot volume=0.6]\n[init_message][disp_message]one\n[se stop buf=1]two\n");
        // 266 is 2 * 133, the two frames that start runs after the splash.
        Assert.Equal("Main Camera[2] clip=se_1 pos=266/8000 volume=0.5 loop playing", game.line("Main Camera[2]"));
        Assert.Equal("Main Camera[4] clip=se_2 pos=266/4000 volume=0.6 once playing", game.line("Main Camera[4]"));
        game.run(60);
        // se_2 holds 4000 samples; 62 frames * 133 = 8246 is past its end, so its line is gone.
        Assert.Null(game.line("Main Camera[4]"));
        Assert.Empty(game.main.sound.oneShot);
        // The finished one-shot leaves neither a list entry nor an OneShotSE component behind.
        Assert.Empty(game.main.sound.gameObject.GetComponents<OneShotSE>());
        game.click(2);
        // Stopping buf 1 rewinds that channel to 0 and leaves its line in the picture.
        Assert.Equal("Main Camera[2] clip=se_1 pos=0/8000 volume=0.5 loop stopped", game.line("Main Camera[2]"));
    }

    // A stray four-character line is skipped; :[1]= 2 sets flag 1, :[2]= [1] copies it to flag 2, :[0]++ counts the passes; the link jumps back while flag 0 < flag 2.
    [Fact]
    public void LinkConditionOnFlagsJumpsBackUntilTheLabelsCountEnough()
    {
        TestGame game = new TestGame();
        // Gives cond bgm_1's audio, so its own .sli.txt can define the labels and the link.
        File.Copy(Path.Combine(game.data, "bgm_1.wav"), Path.Combine(game.data, "cond.wav"));
        game.write("cond.wav.sli.txt", "Note\nLabel Position=100;Name=:[1]= 2;\nLabel Position=200;Name=:[2]= [1];\nLabel Position=1000;Name=:[0]++;\n"
            + "Link From=2000;To=500;Smooth=False;Condition=lt;RefValue=0;CondVar=2;\nLabel Position=3000;Name=PASSED;\n");
        game.start("[bgm storage=cond loop=false]\n");
        Recorder r = record(game);
        game.run(60);
        // On the first pass, flag 0 becomes 1 at 1000, and 1 < 2 jumps back to 500. The second
        // pass raises it to 2, so the link does not jump and playback reaches 3000.
        Assert.Equal(2, game.main.sound.bgm.flags[2]);
        Assert.Equal(2, game.main.sound.bgm.flags[0]);
        Assert.Single(r.got.FindAll(t => t == "PASSED"));
        // Label names that start with ":" act on flags and are not sent as triggers.
        Assert.DoesNotContain(":[0]++", r.got);
    }

    [Fact]
    public void VolumeIsChannelTimesFadeTimesConfigAndMuteSilences()
    {
        TestGame game = new TestGame();
        // These are set after the constructor's reset and before start, so the game plays with
        // them.
        ANSystemConfig.bgmVolume = 0.5f;
        ANSystemConfig.seVolume = 0.25f;
        game.start("[bgm storage=bgm_1 volume=0.8][se storage=se_1 volume=0.8]\n");
        game.main.sound.bgm.fadeVolume = 0.5f;
        game.run(1);
        Assert.Contains("clip=bgm_1 pos=", game.line("Main Camera[0]"));
        // 0.8 channel * 0.5 fade * 0.5 bgmVolume = 0.2.
        Assert.Contains("volume=0.2 loop", game.line("Main Camera[0]"));
        // The se has no fade set, so 0.8 * 0.25 seVolume = 0.2.
        Assert.Contains("volume=0.2 once", game.line("Main Camera[1]"));
        // Mute takes effect on the next frame for both channels.
        ANSystemConfig.mute = true;
        game.run(1);
        Assert.Contains("volume=0 loop", game.line("Main Camera[0]"));
        Assert.Contains("volume=0 once", game.line("Main Camera[1]"));
    }
}
