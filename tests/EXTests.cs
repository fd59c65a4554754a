/*
 * Plays short scripts through TestGame and checks the EX layer system through the printed picture,
 * which has one text line per layer giving its path, textures, position, size, rotation, opacity
 * and transition values. The helpers read that text: game.line picks one layer's line, pos pulls
 * out its position, screen drops the audio part, and layers reaches the EXLayerManager so a test
 * can check a character's or image's state. Each test starts a script, moves on frame by frame
 * with run or page by page with next or click, and checks the picture at chosen moments of a
 * transition, move or action.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ANovel;
using ANovel.EX;
using Xunit;

// The EX tags on the shipped envinit: stages room/street (times day/night), the character aoi
// (faces normal/smile), transitions fade/wipe (rule_wipe, vague 32), the action array "hop".
public class EXTests
{
    /// <summary>
    /// Script opening that shows the room stage and the character aoi with no transition, so later
    /// tags in a test start from both already on screen.
    /// </summary>
    const string shown = "[room time=0]\n[char name=aoi time=0]\n";

    /// <summary>
    /// The `as` cast gives null if main.layers is another kind of manager, and any test reaching
    /// chara or image through it would then throw NullReferenceException instead of failing an
    /// assertion.
    /// </summary>
    static EXLayerManager layers(TestGame game)
    {
        return game.main.layers as EXLayerManager;
    }

    // Lets the page's text finish, then clicks to the next page.
    static void next(TestGame game, int frames)
    {
        // The four run frames let the current page's text finish first. The frame count goes to
        // click unchanged, and the tests choose it so their next check lands at a given point of
        // the transition that follows.
        game.run(4);
        game.click(frames);
    }

    static string screen(TestGame game)
    {
        // Keeps only the picture text before the first "audio", so two screens can be compared
        // without their audio state. If the picture has no "audio", IndexOf gives -1 and Substring
        // throws.
        return game.picture.Substring(0, game.picture.IndexOf("audio"));
    }

    // The picture's pos=(x,y) of a layer.
    static Vector2 pos(TestGame game, string path)
    {
        // For a line containing "pos=(300,200) size=..." the text after "pos=(" up to ')' is
        // "300,200", which gives (300,200); negative values such as "-200,-50" parse the same way.
        // A layer with no line makes game.line give null, and Substring then throws.
        string l = game.line(path);
        string p = l.Substring(l.IndexOf("pos=(") + 5);
        string[] xy = p.Substring(0, p.IndexOf(')')).Split(',');
        return new Vector2(float.Parse(xy[0]), float.Parse(xy[1]));
    }

    [Fact]
    public void StageShowsChangesItsTimeByItsNameAndChangesStage()
    {
        TestGame game = new TestGame().start("[room canskip=true]\np1\n[room night trans=wipe]\np2\n[stage stage=street day xpos=40 trans=fade]\np3\n");
        // FadeTex with no MainTex means the first room is still fading in, and a click finishes it
        // at Trans=0.
        Assert.Contains("Layers/stage-fore tex=FadeTex:bg_room_day", game.picture);
        game.click(2);
        Assert.Equal("Layers/stage-fore tex=MainTex:bg_room_day pos=(0,0) size=(1280,720) rot=0 opacity=255 Trans=0", game.line("Layers/stage-fore"));
        next(game, 20);
        // The wipe holds the new and old textures and the rule_wipe rule image on the same fore
        // layer, with the vague 32 named in envinit for that transition.
        Assert.Contains("Layers/stage-fore tex=MainTex:bg_room_night,FadeTex:bg_room_day,RuleTex:rule_wipe", game.picture);
        Assert.Contains("Trans=0.6 Vague=32", game.line("Layers/stage-fore"));
        game.run(40);
        Assert.StartsWith("Layers/stage-fore tex=MainTex:bg_room_night pos=(0,0) size=(1280,720)", game.line("Layers/stage-fore"));
        next(game, 15);
        // Naming another stage loads it on the back layer at xpos 40, while the fore layer keeps
        // the night room and is partway faded out (Trans=0.47).
        Assert.StartsWith("Layers/stage-back tex=MainTex:bg_street_day pos=(40,0)", game.line("Layers/stage-back"));
        Assert.Contains("Layers/stage-fore tex=MainTex:bg_room_night pos=(0,0) size=(1280,720) rot=0 opacity=255 Trans=0.47", game.picture);
        game.run(30);
        // Once the fade ends the back layer is gone and the fore layer holds the street with the
        // back layer's xpos.
        Assert.Null(game.line("Layers/stage-back"));
        Assert.StartsWith("Layers/stage-fore tex=MainTex:bg_street_day pos=(40,0) size=(1280,720)", game.line("Layers/stage-fore"));
    }

    [Fact]
    public void CharacterShowsChangesFaceMovesChangesLevelAndHides()
    {
        TestGame game = new TestGame();
        // Adds declared positions "right" and "left" to the envinit read from disk before
        // "center", so the later tags can name them.
        game.write("envinit.json", File.ReadAllText(Path.Combine(game.data, "envinit.json")).Replace("\"center\":", "\"right\": { \"xpos\": 300 }, \"left\": { \"xpos\": -200, \"ypos\": 50 }, \"center\":"));
        game.start("[room time=0]\n[newlay name=sign file=img_sign level=1]\n[layer name=sign time=0]\n[char name=aoi sync]\np1\n" +
            "[aoi smile]\np2\n[char name=aoi xpos=-300 trans=fade]\np3\n[char name=aoi level=2]\np4\n[aoi hide]\np5\n[char name=aoi time=0]\np6\n[char name=aoi hide time=0]\np7\n" +
            "[aoi hide]\n[char name=nosuch]\n[char name=aoi right time=0]\n[aoi left trans=fade]\np8\n[aoi pos=right xpos=100 time=0]\np9\n");
        // The sync tag fades aoi in with body and face on one fore layer, both as Fade textures
        // until it is done.
        Assert.Contains("Layers/aoi-fore tex=FadeTex:aoi_stand_uniform,FadeFaceTex:aoi_face_normal", game.picture);
        game.click(2);
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_normal pos=(0,0) size=(400,600) rot=0 opacity=255 Trans=0", game.picture);
        // the face crossfades on the one layer, the move fades over to a second one
        next(game, 10);
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,FadeTex:aoi_stand_uniform,MainFaceTex:aoi_face_smile,FadeFaceTex:aoi_face_normal pos=(0,0) size=(400,600) rot=0 opacity=255 Trans=0.7", game.picture);
        next(game, 10);
        // Moving with trans=fade keeps the old place on the fore layer and shows the new xpos -300
        // on the back layer; after the fade the fore layer takes over both.
        Assert.Contains("Layers/aoi-back tex=FadeTex:aoi_stand_uniform,FadeFaceTex:aoi_face_smile pos=(-300,0)", game.picture);
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_smile pos=(0,0)", game.picture);
        game.run(30);
        Assert.Null(game.line("Layers/aoi-back"));
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_smile pos=(-300,0) size=(400,600) rot=0 opacity=255 Trans=0", game.picture);
        // level 2 draws over the level 1 image
        Assert.True(game.picture.IndexOf("Layers/aoi-fore") < game.picture.IndexOf("Layers/sign-fore"));
        next(game, 40);
        Assert.True(game.picture.IndexOf("Layers/aoi-fore") > game.picture.IndexOf("Layers/sign-fore"));
        next(game, 10);
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_smile pos=(-300,0) size=(400,600) rot=0 opacity=255 Trans=0.3", game.picture);
        game.run(30);
        Assert.Null(game.line("Layers/aoi-fore"));
        // After hiding with a fade (Trans=0.3 midway) the layer is removed and the character's
        // state is HIDE.
        Assert.Equal(EXObject.EVENTMODE.HIDE, layers(game).chara["aoi"].STATE);
        // p6 shows aoi again at once and p7 hides it at once, both with time=0.
        next(game, 3);
        Assert.NotNull(game.line("Layers/aoi-fore"));
        next(game, 3);
        Assert.Null(game.line("Layers/aoi-fore"));
        // hiding a hidden character or naming an unknown one does nothing; declared positions,
        // by a bare name or pos=, and xpos= on the same tag wins
        next(game, 10);
        // ypos 50 from the envinit "left" shows as pos y -50: the picture's y runs opposite to
        // ypos. Fore is at "right" (300,0) and back at "left" while the fade runs.
        Assert.Equal(new Vector2(300, 0), pos(game, "Layers/aoi-fore"));
        Assert.Equal(new Vector2(-200, -50), pos(game, "Layers/aoi-back"));
        game.run(30);
        Assert.Equal(new Vector2(-200, -50), pos(game, "Layers/aoi-fore"));
        next(game, 3);
        // pos=right would give x 300, but the xpos=100 on the same tag wins.
        Assert.Equal(new Vector2(100, 0), pos(game, "Layers/aoi-fore"));
    }

    [Fact]
    public void NewlayLayerAndDellayMakeShowAndRemoveAnImage()
    {
        TestGame game = new TestGame().start("[newlay name=sign file=img_sign xpos=300 ypos=-200]\n[layer name=sign]\np1\n[sign xpos=0 time=0]\np2\n[dellay name=sign]\n[layer name=sign]\np3\n");
        // ypos=-200 shows as pos y 200, and size=(300,200) is the image's own size, as the newlay
        // has no size of its own.
        Assert.Contains("Layers/sign-fore tex=FadeTex:img_sign pos=(300,200) size=(300,200)", game.picture);
        game.run(60);
        Assert.Contains("Layers/sign-fore tex=MainTex:img_sign pos=(300,200) size=(300,200) rot=0 opacity=255 Trans=0", game.picture);
        next(game, 3);
        // xpos=0 moves only x; y keeps its 200.
        Assert.StartsWith("Layers/sign-fore tex=MainTex:img_sign pos=(0,200)", game.line("Layers/sign-fore"));
        // naming it again after dellay does nothing
        next(game, 3);
        Assert.Null(game.line("Layers/sign-fore"));
        // After dellay the tag name sign is no longer registered, so the later [layer name=sign]
        // shows nothing.
        Assert.False(ANovelController.tagEvent.ContainsKey("sign"));
    }

    [Fact]
    public void BegintransChangesSeveralThroughOneTransition()
    {
        TestGame game = new TestGame().start(shown + "[newlay name=sign file=img_sign]\n[layer name=sign time=0]\np1\n" +
            "[begintrans]\n[room night]\n[char name=aoi hide]\n[sign xpos=100]\n[endtrans trans=fade]\np2\n" +
            "[room hide time=0]\np3\n[begintrans]\n[street day]\n[char name=aoi scale=150]\n[endtrans trans=fade]\np4\n" +
            "[action target=aoi hop]\np5\n[char name=aoi xpos=100 time=0]\np6\n");
        next(game, 10);
        // While the begintrans group fades, the picture has a screen-sized copy at Trans 0.3 over
        // SubLayers back layers that hold the changed stage and sign, and aoi's fore layer is
        // still listed even though the group hides it.
        Assert.Contains("SubLayers/copy tex=tex:<1280x720> pos=(0,0) size=(1280,720) rot=0 opacity=255 Trans=0.3", game.picture);
        Assert.Contains("SubLayers/stage-back tex=MainTex:bg_room_night", game.picture);
        Assert.Contains("SubLayers/sign-back tex=MainTex:img_sign pos=(100,0)", game.picture);
        Assert.Contains("Layers/aoi-fore", game.picture);
        game.run(30);
        Assert.DoesNotContain("SubLayers", game.picture);
        Assert.Null(game.line("Layers/aoi-fore"));
        Assert.StartsWith("Layers/stage-fore tex=MainTex:bg_room_night", game.line("Layers/stage-fore"));
        Assert.StartsWith("Layers/sign-fore tex=MainTex:img_sign pos=(100,0)", game.line("Layers/sign-fore"));
        // When the group ends the SubLayers are gone and every change of the group is on the fore
        // layers together.
        Assert.Equal(EXObject.EVENTMODE.SHOW, layers(game).image["sign"].STATE);
        // a stage with no fore layer gets one from the back
        next(game, 3);
        next(game, 40);
        Assert.DoesNotContain("SubLayers", game.picture);
        Assert.StartsWith("Layers/stage-fore tex=MainTex:bg_street_day", game.line("Layers/stage-fore"));
        // the scale set inside the transition stays after an action and the next change
        next(game, 40);
        next(game, 3);
        // scale=150 set inside the second group stays through the hop action and the later xpos
        // change: the 400x600 body is shown at 600x900, which is 1.5 times each side.
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_normal pos=(100,0) size=(600,900)", game.picture);
    }

    [Fact]
    public void ActionsByModuleAndFromEnvinitRunTheirStepsInOrder()
    {
        TestGame game = new TestGame().start(shown + "p1\n[action target=stage module=LayerQuakeActionModule vibration=10 time=300]\n[action target=aoi hop]\np2\n[action target=aoi action=nosuch]\np3\n[action target=aoi module=LayerAccelMoveModule x=200 time=600]\np4\n");
        // Positions are taken relative to the stage because the quake shifts the whole screen, the
        // aoi layer included.
        next(game, 7);
        // the quake moves the whole screen, the first step of hop jumps
        Vector2 stage = pos(game, "Layers/stage-fore");
        Assert.NotEqual(Vector2.zero, stage);
        // The 30 upward is the first step of hop, and x has not moved from the stage yet.
        Assert.Equal(30f, pos(game, "Layers/aoi-fore").y - stage.y, 0);
        Assert.Equal(0f, pos(game, "Layers/aoi-fore").x - stage.x, 0);
        game.run(14);
        Assert.Equal(Vector2.zero, pos(game, "Layers/stage-fore"));
        Assert.Equal(0f, pos(game, "Layers/aoi-fore").y, 0);
        // After the quake ends the stage is back at zero; the hop has landed again and is partway
        // along x toward 100.
        Assert.InRange(pos(game, "Layers/aoi-fore").x, 10, 90);
        game.run(20);
        Assert.Equal(new Vector2(100, 0), pos(game, "Layers/aoi-fore"));
        // The finished action leaves aoi at x 100 and keeps that as its xoffset, and no EXAction
        // event is left running.
        Assert.Equal(100, layers(game).chara["aoi"].xoffset);
        Assert.Empty(game.main.eventManager.containEvents("EXAction", "type"));
        // an action the table lacks does nothing
        next(game, 3);
        Assert.Empty(game.main.eventManager.containEvents("EXAction", "type"));
        Assert.Equal(new Vector2(100, 0), pos(game, "Layers/aoi-fore"));
        // halfway through, an accelerating move has gone a quarter of the way
        next(game, 18);
        // 115 to 135 brackets 125: from x 100, a quarter of the 100 left to the target x 200.
        Assert.InRange(pos(game, "Layers/aoi-fore").x, 115, 135);
    }

    [Fact]
    public void ALoopingActionRunsUntilTheNextPageThenLeavesItsBaseValue()
    {
        TestGame game = new TestGame().start(shown + "[action target=aoi module=LayerNormalRotateModule angvel=90]\np1\np2\n");
        game.run(600);
        Assert.NotEmpty(game.main.eventManager.containEvents("EXAction", "type"));
        // The trailing space keeps "rot=0 " from matching a value such as rot=0.25.
        Assert.DoesNotContain("rot=0 ", game.line("Layers/aoi-fore"));
        game.click(2);
        // The click to p2 stops the looping rotation and puts the layer back to rot 0.
        Assert.Contains("rot=0 ", game.line("Layers/aoi-fore"));
        Assert.Empty(game.main.eventManager.containEvents("EXAction", "type"));
    }

    [Fact]
    public void WmoveFollowsItsPathAndWloopmoveReturns()
    {
        TestGame game = new TestGame().start(shown + "[wmove target=aoi path=(100,0,255,100,100,0)(100,-100,128,150,150,10) time=300]\n" +
            "[newlay name=sign file=img_sign]\n[layer name=sign time=0]\n[wloopmove layer=sign path=(@+100,@,255,100,100,0) time=200 return]\np1\n" +
            "p2\n[wloopmove target=aoi path=(@,@+50,128,150,150,10) time=200 accel=-2]\np3\n");
        game.run(9);
        // Near allows a difference under 2, because positions partway through a move need not be
        // whole numbers.
        Assert.Equal(new Vector2(50, 0), pos(game, "Layers/aoi-fore"), new Near());
        game.run(30);
        // The last wmove point (100,-100,128,150,150,10) gives pos (100,100), opacity 128, rot 10
        // and size 600x900, which is 400x600 zoomed to 150 on both axes; zoomx is checked as 150.
        Assert.Equal("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_normal pos=(100,100) size=(600,900) rot=10 opacity=128 Trans=0", game.line("Layers/aoi-fore"));
        Assert.Equal(150, layers(game).chara["aoi"].zoomx);
        // out to 100 and back in 400 ms, then back the same way
        Assert.InRange(pos(game, "Layers/sign-fore").x, 0, 100);
        List<float> xs = new List<float>();
        for (int i = 0; i < 60; i++)
        {
            game.run(1);
            xs.Add(pos(game, "Layers/sign-fore").x);
        }
        Assert.InRange(xs.Max(), 95, 100);
        Assert.InRange(xs.Min(), 0, 5);
        game.click(2);
        // Clicking on ends the sign's looping move, so no MoveEvent is left.
        Assert.Empty(game.main.eventManager.containEvents("MoveEvent", "type"));
        // a decelerating loop passes its last point without reading past it
        next(game, 60);
        // The decelerating loop (accel=-2) is still running after the 60 frames.
        Assert.NotEmpty(game.main.eventManager.containEvents("MoveEvent", "type"));
    }

    [Fact]
    public void AnActionStartedDuringAChangeMovesOnToTheNewForeLayer()
    {
        TestGame game = new TestGame().start(shown + "p1\n[char name=aoi xpos=200 trans=fade]\n[action target=aoi module=LayerNormalMoveModule y=100 time=1000]\np2\n");
        next(game, 2);
        EXCharacter aoi = layers(game).chara["aoi"];
        Assert.Equal(EXObject.EVENTMODE.CHANGE, aoi.STATE);
        // The move started on the back layer, the new place at xpos 200, which rises (pos y below
        // zero) while the old fore layer stays at 0.
        Assert.True(pos(game, "Layers/aoi-back").y < 0);
        Assert.Equal(0f, pos(game, "Layers/aoi-fore").y);
        game.run(35);
        Assert.Equal(EXObject.EVENTMODE.SHOW, aoi.STATE);
        Assert.Null(game.line("Layers/aoi-back"));
        float y = pos(game, "Layers/aoi-fore").y;
        // When the fade ends the new fore layer carries on the rise from about halfway instead of
        // starting over.
        Assert.InRange(y, -70, -30);
        game.run(10);
        Assert.True(pos(game, "Layers/aoi-fore").y < y);
        game.run(30);
        Assert.Equal(new Vector2(200, -100), pos(game, "Layers/aoi-fore"));
        // The move ends at y -100 from y=100, recorded as yoffset 100, with the xpos 200 of the
        // change kept.
        Assert.Equal(100, aoi.yoffset);
    }

    [Fact]
    public void ATransitionSavedMidwayIsRebuiltFromItsTypeNameAndEndsTheSame()
    {
        // nostop and nosync let the script reach p3 while both one-second transitions of aoi and
        // the room are still running.
        TestGame game = new TestGame().start(shown + "p1\n[char name=aoi xpos=200 time=1000 nostop]\n[room night time=1000 nostop nosync]\np2\np3\n");
        next(game, 20);
        next(game, 2);
        // S is pressed midway through both transitions, which by the test's name saves; the 90
        // frames after it let them finish, giving the screen to compare with.
        Host.KeyDown(KeyCode.S);
        game.run(90);
        string done = screen(game);
        Assert.Contains("Layers/aoi-fore tex=MainTex:aoi_stand_uniform,MainFaceTex:aoi_face_normal pos=(200,0)", done);
        // L, by the test's name, loads that save: aoi is again in CHANGE with its back layer
        // fading in, and the stage is in ONLAYCHANGE.
        Host.KeyDown(KeyCode.L);
        game.run(10);
        Assert.Equal(EXObject.EVENTMODE.CHANGE, layers(game).chara["aoi"].STATE);
        Assert.Equal(EXObject.EVENTMODE.ONLAYCHANGE, layers(game).stage.STATE);
        Assert.Contains("Layers/aoi-back tex=FadeTex:aoi_stand_uniform", game.picture);
        game.run(90);
        // The reloaded transitions end on the same screen text, audio part left out, as the first
        // run.
        Assert.Equal(done, screen(game));
    }

    class Near : IEqualityComparer<Vector2>
    {
        public bool Equals(Vector2 a, Vector2 b) { return Vector2.Distance(a, b) < 2; }
        /// <summary>
        /// Every vector hashes to 0, since vectors within 2 of each other must count as equal and
        /// no hash of the value could keep that.
        /// </summary>
        public int GetHashCode(Vector2 v) { return 0; }
    }
}
