/*
 * Runs short scenarios of picture tags and checks each layer's printed line: textures by slot,
 * centred position, size, rotation, opacity and transition amount. Timed tags are checked partway
 * through and again after their time has passed, and clicks move past waits and "end" lines. The
 * last four tests call GraphicLayer, LayerManager and MayohituInit directly, but they still start
 * a game first, because the layers property reads the manager from ANovelController.main.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ANovel;
using Xunit;

/// <summary>
/// The game's picture tags on the layers (fore/back pages, the background, the whole-screen copy).
/// One frame is 16.7 ms.
/// </summary>
public class LayerTagTests
{
    /// <summary>
    /// Read anew on each use, so it points at whichever TestGame was started last.
    /// </summary>
    static LayerManager layers { get { return (LayerManager)ANovelController.main.layers; } }

    [Fact]
    public void ImageLayoptAndBacklayPrepareTheBackPageThatTransShows()
    {
        // The first trans shows layer 2, placed on the back page, while back layer 1 is moved to
        // left 700. The second trans changes only layer 1's texture.
        TestGame game = new TestGame().start(
            "[image layer=1 storage=ch1_a left=100 top=60 visible=true]\n[layopt layer=1 opacity=128]\n" +
            "[backlay]\n[image layer=2 page=back storage=ch2_a left=0 top=0 visible=true]\n" +
            "[layopt layer=1 page=back left=700]\n[trans layer=2 time=300]\n[wt]\nend\n" +
            "[backlay]\n[image layer=1 page=back storage=ch1_b]\n[trans layer=1 time=300]\n[wt]\nend\n");
        // left/top are the image's top-left corner: the centre is 100+200-640, -(60+300-360).
        Assert.Equal("Layers/fore1 tex=MainTex:ch1_a pos=(-340,0) size=(400,600) rot=0 opacity=128 Trans=0", game.line("Layers/fore1"));
        // The back page shows only while its layer is in transition; fore2 was hidden.
        Assert.Null(game.line("Layers/back1"));
        Assert.Null(game.line("Layers/fore2"));
        // The back page is drawn through its FadeTex slot as it fades in; its centre is 0+200-640
        // = -440 and -(0+300-360) = 60.
        Assert.StartsWith("Layers/back2 tex=FadeTex:ch2_a pos=(-440,60)", game.line("Layers/back2"));
        // 20 frames, about 333 ms, pass the 300 ms trans: back2 becomes fore2, and fore1 keeps
        // -340 even though back layer 1 was moved, since the trans named only layer 2.
        game.run(20);
        Assert.StartsWith("Layers/fore2 tex=MainTex:ch2_a pos=(-440,60)", game.line("Layers/fore2"));
        Assert.Null(game.line("Layers/back2"));
        Assert.StartsWith("Layers/fore1 tex=MainTex:ch1_a pos=(-340,0)", game.line("Layers/fore1"));
        // Only the texture changes: the layer keeps its opacity.
        game.run(10);
        // The click moves past "end" so the second backlay and trans run.
        game.click(20);
        Assert.Equal("Layers/fore1 tex=MainTex:ch1_b pos=(-340,0) size=(400,600) rot=0 opacity=128 Trans=0", game.line("Layers/fore1"));
    }

    [Fact]
    public void WholeScreenTransShowsTheNextScreenThroughTheCopyAndCommitsIt()
    {
        // A trans without a layer attribute covers the whole screen, and its rule attribute
        // supplies the rule texture.
        TestGame game = new TestGame().start(
            "[image layer=base storage=bg_1 visible=true]\n[image layer=1 storage=ch1_a visible=true]\n[backlay]\n" +
            "[image layer=base page=back storage=black]\n[layopt layer=1 page=back visible=false]\n" +
            "[image layer=2 page=back storage=ch2_a left=0 top=0 visible=true]\n[trans rule=rule_1 time=600]\n[wt]\nend\n");
        game.run(10);
        // Partway through the trans, the old fore page is still drawn. A 1280x720 copy carries the
        // rule texture and a Vague of 64, and the back page appears as SubLayers without back1,
        // which was hidden there.
        string p = game.picture;
        Assert.Contains("Layers/bgFore tex=MainTex:bg_1", p);
        Assert.Contains("Layers/fore1 tex=MainTex:ch1_a", p);
        Assert.Matches("SubLayers/copy tex=tex:<1280x720>,RuleTex:rule_1 .* Trans=0.[3-4]\\d* Vague=64", p);
        Assert.Contains("SubLayers/bgBack tex=MainTex:black", p);
        Assert.Contains("SubLayers/back2 tex=MainTex:ch2_a", p);
        Assert.DoesNotContain("SubLayers/back1", p);
        // After 40 frames the 600 ms trans is committed: the SubLayers are gone, the back page is
        // now fore, and layer 1 disappears because its back copy was hidden.
        game.run(30);
        p = game.picture;
        Assert.DoesNotContain("SubLayers", p);
        Assert.Contains("Layers/bgFore tex=MainTex:black", p);
        Assert.Contains("Layers/fore2 tex=MainTex:ch2_a pos=(-440,60)", p);
        Assert.DoesNotContain("fore1", p);
        Assert.DoesNotContain("back", p);
    }

    [Fact]
    public void ChangeBackimageFadesAndChangeSceneShowsItsPictureUntilAClick()
    {
        TestGame game = new TestGame().start("[change_backimage storage=bg_1 time=300]\n[change_scene storage=bg_1]\nend\n");
        // The backimage fades in through FadeTex; after 40 frames it sits in MainTex at full
        // opacity, while change_scene's over layer fades in black.
        game.run(7);
        Assert.StartsWith("Layers/bgFore tex=FadeTex:bg_1 pos=(0,0) size=(1280,720)", game.line("Layers/bgFore"));
        game.run(33);
        Assert.Equal("Layers/bgFore tex=MainTex:bg_1 pos=(0,0) size=(1280,720) rot=0 opacity=255 Trans=0", game.line("Layers/bgFore"));
        Assert.Matches("SysLayers/over tex=FadeTex:black .* Trans=0.[34]", game.line("SysLayers/over"));
        game.run(200);
        Assert.StartsWith("Layers/bgFore tex=MainTex:black", game.line("Layers/bgFore"));
        // The scene's picture waits, shown fully (trans 0), for a click; then it fades away.
        Assert.Matches("SysLayers/over tex=MainTex:bg_1,FadeTex:black .* Trans=0$", game.line("SysLayers/over"));
        game.click(70);
        Assert.Null(game.line("SysLayers/over"));
    }

    [Fact]
    public void FadeinCrossfadesOnForeOrFadesOnBackAndFadeoutHides()
    {
        // The layer comes from the digits after "ch", so the three images land on layers 1, 2 and
        // 3, at the centre, the right (320) and the left (-320).
        TestGame game = new TestGame().start(
            "[fadein_image storage1=ch1_a storage2=ch2_a storage3=ch3_a time=100]\np1\n" +
            "[fadein_image storage1=ch1_b time=100]\np2\n[fadein_image storage1=ch1_a pos1=l time=100]\np3\n" +
            "[fadeout_image name1=ch1_a name2=ch3_a time=100]\np4\n");
        Assert.Matches("Layers/fore1 tex=FadeTex:ch1_a pos=\\(0,0\\)", game.picture);
        game.run(10);
        Assert.Contains("Layers/fore2 tex=MainTex:ch2_a pos=(320,0)", game.picture);
        Assert.Contains("Layers/fore3 tex=MainTex:ch3_a pos=(-320,0)", game.picture);
        // Same place and size: fore crossfades into the new image.
        game.click(2);
        Assert.Contains("Layers/fore1 tex=MainTex:ch1_a,FadeTex:ch1_b pos=(0,0)", game.picture);
        game.run(10);
        // Another place: fore fades out while back fades in there.
        game.click(2);
        Assert.Contains("Layers/fore1 tex=MainTex:ch1_b pos=(0,0)", game.picture);
        Assert.Contains("Layers/back1 tex=FadeTex:ch1_a pos=(-320,0)", game.picture);
        // After 10 frames, about 167 ms against 100, back1 is committed to fore1 at -320 and no
        // back layer remains.
        game.run(10);
        Assert.Contains("Layers/fore1 tex=MainTex:ch1_a pos=(-320,0) size=(400,600) rot=0 opacity=255 Trans=0", game.picture);
        Assert.DoesNotContain("back1", game.picture);
        // fadeout_image names ch1_a and ch3_a, so layers 1 and 3 go and layer 2 stays.
        game.click(10);
        Assert.Null(game.line("Layers/fore1"));
        Assert.Null(game.line("Layers/fore3"));
        Assert.NotNull(game.line("Layers/fore2"));
    }

    [Fact]
    public void SlideinAndSlideoutMoveWithOpacityAndAClickSkipsThem()
    {
        TestGame game = new TestGame().start(
            "[slidein_image storage=ch2_a startpos=left afterpos=right time=300]\np1\n[slideout_image name=ch2_a pos=under time=3000]\np2\n");
        // One frame in, the image is near the left and its opacity is still two digits.
        Assert.Matches("Layers/fore2 tex=MainTex:ch2_a pos=\\(-[56]\\d\\d(\\.\\d)?,0\\) .* opacity=\\d\\d ", game.picture);
        game.run(20);
        Assert.Contains("Layers/fore2 tex=MainTex:ch2_a pos=(320,0) size=(400,600) rot=0 opacity=256", game.picture);
        // The click starts slideout under its 3000 ms; after 30 frames y is negative. The next
        // click skips the slide, hides the layer and leaves its top at 600.
        game.click(30);
        Assert.Matches("Layers/fore2 .* pos=\\(320,-\\d+(\\.\\d)?\\)", game.picture);
        game.click(1);
        Assert.Null(game.line("Layers/fore2"));
        Assert.Equal(600f, layers.fore[2].top);
    }

    [Fact]
    public void DispEffectHideEffectAndHideImage()
    {
        TestGame game = new TestGame().start(
            "[fadein_image storage1=ch1_a time=10]\n[disp_effect storage=effect_1 pos=l top=100]\np1\n" +
            "[disp_effect storage=effect_1 left=500 rule=rule_1]\np2\n[hide_effect]\np3\n[hide_image time=100]\np4\n");
        game.run(5);
        // The centre of a 200x200 image whose top is 100, at the left position.
        Assert.Equal("Layers/fore8 tex=MainTex:effect_1 pos=(-320,160) size=(200,200) rot=0 opacity=255 Trans=0", game.line("Layers/fore8"));
        // left=500 puts the centre at 500+100-640 = -40.
        game.click(5);
        Assert.StartsWith("Layers/fore8 tex=MainTex:effect_1 pos=(-40,130)", game.line("Layers/fore8"));
        // hide_effect clears layer 8, and hide_image then fades fore1 out over 100 ms until no
        // layer line is left.
        game.click(5);
        Assert.Null(game.line("Layers/fore8"));
        game.click(3);
        Assert.Matches("Layers/fore1 tex=MainTex:ch1_a .* Trans=0.[3-5]", game.picture);
        game.run(10);
        Assert.DoesNotContain("Layers/", game.picture);
    }

    [Fact]
    public void FlashWaitsShakeAndRollReturnHomeAndClicksSkipThem()
    {
        // left 440 and top 60 centre the 400x600 image at (0,0). The flash is drawn on layer 9 as
        // a 2x2 texture stretched over the screen.
        TestGame game = new TestGame().start(
            "[image layer=1 storage=ch1_a left=440 top=60 visible=true]\n[flash color=white time=400 count=2]\n[wflash]\np1\n" +
            "[shake_image name1=ch1_a time=5000 vmax=20]\np2\n[roll_image name1=ch1_a time=300 hmax=20]\np3\n");
        game.run(2);
        Assert.Matches("Layers/fore9 tex=MainTex:<2x2> pos=\\(0,0\\) size=\\(1280,720\\) rot=0 opacity=1\\d\\d ", game.picture);
        // The second of the two flashes rises again.
        game.run(11);
        Assert.Equal("Layers/fore9 tex=MainTex:<2x2> pos=(0,0) size=(1280,720) rot=0 opacity=85 Trans=0", game.line("Layers/fore9"));
        // Once both flashes end, layer 9 is gone; the click after that moves past p1 and starts
        // the shake.
        game.run(30);
        Assert.Null(game.line("Layers/fore9"));
        game.click(10);
        Assert.NotEqual(0f, layers.fore[1].top);
        // The click skips the 5000 ms shake and puts top back at 0. The roll that follows moves
        // left, and it returns to (0,0) within 20 frames, about 333 ms against 300.
        game.click(30);
        Assert.Equal(0f, layers.fore[1].top);
        game.click(5);
        Assert.NotEqual(0f, layers.fore[1].left);
        game.run(20);
        Assert.Contains("Layers/fore1 tex=MainTex:ch1_a pos=(0,0)", game.picture);
    }

    [Fact]
    public void StaffrollScrollsItsImagesUp()
    {
        TestGame game = new TestGame().start("[staffroll]\nend\n");
        // After 600 frames, layer 0 lies low and black while layer 1 has moved above the centre;
        // 120 frames later, layer 0 holds the second image.
        game.run(600);
        Assert.Matches("Layers/fore0 tex=MainTex:black pos=\\(0,5\\d\\d", game.picture);
        Assert.Matches("Layers/fore1 tex=MainTex:staffroll_1 pos=\\(0,-\\d\\d", game.picture);
        game.run(120);
        Assert.Contains("Layers/fore0 tex=MainTex:staffroll_2", game.picture);
    }

    // The rules the tags rest on.

    [Fact]
    public void CheckOnlyTransAllowsACrossfadeOnlyWhenNothingButTheTextureDiffers()
    {
        new TestGame().start("end\n");
        GraphicLayer f = layers.fore[4], b = layers.back[4];
        f.loadTexture("ch1_a");
        // b starts as a copy of f and differs only by its texture, so the crossfade is allowed.
        // Each change below is made to a fresh copy; visible = true differs because f was never
        // made visible.
        b.copyLayer(f);
        b.loadTexture("ch2_a");
        Assert.True(f.checkOnlyTrans(b));
        foreach (System.Action<GraphicLayer> change in new System.Action<GraphicLayer>[] {
            l => l.left = 5, l => l.top = 5, l => l.width = 5, l => l.rotate = 5,
            l => l.visible = true, l => l.image.opacity = 5 })
        {
            b.copyLayer(f);
            change(b);
            Assert.False(f.checkOnlyTrans(b));
        }
    }

    [Fact]
    public void ALayerAndItsMaterialComeBackFromTheirStore()
    {
        TestGame game = new TestGame().start("[image layer=3 storage=ch1_a left=10 top=20 opacity=100 visible=true]\nend\n");
        GraphicLayer a = layers.fore[3], b = layers.fore[5];
        a.loadFadeTexture("ch2_a");
        a.loadRuleTexture("rule_1");
        a.image.trans = 0.25f;
        a.image.color = new Color(1, 0.5f, 0);
        a.image.mat.shader = MayohituInit.chara;
        a.rotate = 30;
        a.trans = true;
        List<string> rl = new List<string>();
        // getStoreData fills rl with the texture names in main, fade, rule order. Layer 5 is
        // restored from the JSON copy, and its printed line matches layer 3's once Substring(14)
        // drops the name.
        b.restore(ANUtility.getJsonStoreData(a.getStoreData(rl)));
        Assert.Equal(new[] { "ch1_a", "ch2_a", "rule_1" }, rl.ToArray());
        game.run(1);
        Assert.Equal(game.line("Layers/fore3").Substring(14), game.line("Layers/fore5").Substring(14));
        Assert.Equal(a.image.color, b.image.color);
        Assert.Equal(MayohituInit.chara, b.image.mat.shader);
        // 400 is the loaded image's width, the same as the size=(400,600) printed for these
        // characters.
        Assert.Equal(400f, b.image.mainParam.width);
        Assert.True(b.trans);
    }

    [Fact]
    public void GetLayerTakesANumberOrBaseOnEitherPage()
    {
        new TestGame().start("end\n");
        // Parses a made-up tag x so that GetLayer receives a TAGData carrying the given
        // attributes.
        System.Func<string, ANLayer> get = s => layers.GetLayer(ANParser.parserLine("[x " + s + "]")[0]);
        Assert.Same(layers.fore[3], get("layer=3"));
        Assert.Same(layers.back[3], get("layer=3 page=back"));
        Assert.Same(layers.fore[9], get("layer=9 page=fore"));
        Assert.Same(layers.bgFore, get("layer=base"));
        Assert.Same(layers.bgBack, get("layer=base page=back"));
    }

    [Fact]
    public void MayohituInitPutsEachCharacterOnItsLayerAndPositions()
    {
        // The layer is the number after "ch"; short and long position names give the same offsets
        // from the centre.
        Assert.Equal(new[] { 1, 5, 7 }, new[] { "ch1_a", "ch5_smile", "ch7_b" }.Select(MayohituInit.strageLayerConvert).ToArray());
        Assert.Equal(new[] { -320, 0, 320, -320, 0, 320 },
            new[] { "l", "c", "r", "left", "center", "right" }.Select(MayohituInit.getPos).ToArray());
        // DispEffect counts from the left edge, FadeInImage from the centre: the same place.
        Assert.Equal(MayohituInit.getPos("l"), (int)MayohituInit.left_center - ANSystemConfig.scWidth / 2);
        Assert.Equal(MayohituInit.getPos("r"), (int)MayohituInit.right_center - ANSystemConfig.scWidth / 2);
        Assert.Equal("ch1", MayohituInit.getName("ch1_a"));
    }
}
