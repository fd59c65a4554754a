/*
 * Saves with S, plays on, loads with L and compares the game with what was captured at the save:
 * screen lines, script position, log, variables, audio and running events. waitLoad advances up to
 * 100 frames while main.loading is set, so the assertions run after the load. The screen helper
 * cuts the picture before its audio part and replaces the line of the character that wloopmove
 * moves, whose position changes each frame, with its name.
 */
using System.IO;
using ANovel;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
    /// <summary>
    /// The scenario sets v to 0.5 inside the bgm volume and starts a looping move of aoi. After
    /// page two it sets the bgm volume to 0.2 and plays se_1, so the load has to undo both.
    /// </summary>
    const string scenario = "[init_message][bgm storage=bgm_1 volume=&(v=0.5)]\n[room time=0]\n[char name=aoi time=0]\n" +
        "[wloopmove target=aoi path=(200,0,255,100,100,0) time=1000 return nostop]\n[image storage=ch1_a layer=1 visible=true]\n" +
        "[change_message]\n[disp_message storage=ch1]\npage one\npage two\n[image storage=ch2_a layer=2 visible=true][se storage=se_1 volume=&(v=0.2)][bgm storage=bgm_1 volume=0.2]\npage three\npage four\n";

    // The screen without the character that wloopmove moves
    static string screen(TestGame game)
    {
        string p = game.picture;
        return p.Substring(0, p.IndexOf("audio")).Replace(game.line("Layers/aoi-fore"), "aoi");
    }

    static void key(TestGame game, KeyCode k)
    {
        Host.KeyDown(k);
        game.run(1);
    }

    static void waitLoad(TestGame game)
    {
        for (int i = 0; i < 100 && game.main.loading; i++)
        {
            game.run(1);
        }
    }

    [Fact]
    public void LoadingASaveBringsBackTheScreenSpeakersLogAndPosition()
    {
        TestGame game = new TestGame().start(scenario);
        game.run(90);
        Assert.Contains("| page one", game.picture);
        game.click(1);
        // Captured one frame after the click, just before S saves; textIndex is the script
        // position to come back to.
        string saved = screen(game);
        int line = game.main.textIndex;
        Assert.Contains("aoi\n", saved);
        Assert.Contains("Layers/fore1 tex=MainTex:ch1_a", saved);
        key(game, KeyCode.S);
        game.run(60);
        game.click(60);
        game.click(60);
        Assert.Contains("| page four", game.picture);
        Assert.Contains("clip=se_1", game.picture);

        key(game, KeyCode.L);
        waitLoad(game);
        game.run(1);
        Assert.Equal(saved, screen(game));
        Assert.Equal(line, game.main.textIndex);
        // The log holds only the saved page, with its speaker tag, and nothing typed after the
        // save.
        Assert.Equal(new[] { "[dispname name=ch1]page one" }, game.main.log.data.ToArray());
        Assert.Equal(0.5f, ANUtility.variables["v"]);
        Assert.Contains("Main Camera[0] clip=bgm_1", game.picture);
        // The bgm is back at 0.5 and looping, and no one-shot sound from after the save is
        // playing.
        Assert.Contains("volume=0.5 loop playing", game.picture);
        Assert.DoesNotContain("once playing", game.picture);
        // Exactly one move event after the load, so the loop is restored without a duplicate.
        Assert.Single(game.main.eventManager.containEvents("EXMoveEvent", "type"));
        game.run(30);
        Assert.Contains("| page two", game.picture);
        Assert.NotEqual(saved, screen(game));
        game.click(60);
        Assert.Contains("| page three", game.picture);
        Assert.Contains("Layers/fore2 tex=MainTex:ch2_a", game.picture);
    }

    [Fact]
    public void LoadingASlotThatDoesNotExistLeavesTheGame()
    {
        // Slot 0 has no save file, so L leaves the game running on page one.
        TestGame game = new TestGame().start("[init_message]\n[disp_message]\npage one\npage two\n");
        game.run(60);
        key(game, KeyCode.L);
        game.run(30);
        Assert.False(File.Exists(ANSaveLoad.getPath(0)));
        Assert.Contains("| page one", game.picture);
        game.click(30);
        Assert.Contains("| page two", game.picture);
    }

    [Fact]
    public void ASaveInTheMiddleOfALineKeepsTheTypingThePageAndAPausedBgm()
    {
        // change_backimage save=true saves when it ends, while the text before it is being typed
        TestGame game = new TestGame().start("[init_message][bgm storage=bgm_1][bgm pause]\n[disp_message]\n" +
            "and the rest of the line[change_backimage storage=black save=true time=100]\nnext\n");
        game.run(45);
        // The bgm line is taken once it is paused, to compare with the line after the load.
        string paused = game.line("Main Camera[0]");
        Assert.Contains("paused", paused);
        key(game, KeyCode.S);
        game.run(90);
        game.click(30);
        Assert.Contains("| next", game.picture);
        key(game, KeyCode.L);
        waitLoad(game);
        // The load restores the paused bgm and restarts typing from the save point: only "and"
        // shows at first, and the whole line shows 60 frames later.
        Assert.Equal(paused, game.line("Main Camera[0]"));
        Assert.Contains("| and", game.picture);
        Assert.DoesNotContain("the line", game.picture);
        game.run(60);
        Assert.Contains("| and the rest of the line\n", game.picture);
        game.click(30);
        Assert.Contains("| next", game.picture);
    }

    [Fact]
    public void AFlashSavedMidwayEndsAtTheLoadAndLaterLayersDrawOverRestoredOnes()
    {
        // disp_message saves when it ends, while the flash still runs
        TestGame game = new TestGame().start("[init_message][room time=0][aoi time=0][aoi hide time=0][aoi time=0][aoi hide time=0]\n" +
            "[newlay name=sign file=img_sign][layer name=sign time=0]\n" +
            "[flash storage=effect_1 time=1500]\n[disp_message]\npage one\n[char name=aoi time=0]\npage two\n");
        game.run(40);
        // The flash is still on layer 9 when S saves.
        Assert.NotNull(game.line("Layers/fore9"));
        key(game, KeyCode.S);
        game.run(120);
        // a new session counts its layers from nothing
        ANovel.EX.EXLayerManager.index = 0;
        key(game, KeyCode.L);
        waitLoad(game);
        game.run(60);
        // The flash that was running at the save is not replayed after the load.
        Assert.Null(game.line("Layers/fore9"));
        game.click(30);
        Assert.Contains("| page two", game.picture);
        // aoi, shown again after the load, comes after the restored sign layer in the picture's
        // order.
        Assert.True(game.picture.IndexOf("Layers/aoi-fore") > game.picture.IndexOf("Layers/sign-fore"));
    }
}
