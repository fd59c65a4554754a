/*
 * Drives the reader with keys, the mouse wheel, right clicks and touches, then checks which of
 * twelve numbered pages the picture shows. Every test goes through start, which loads the same
 * scenario and runs 60 frames. The key and touch helpers pair each input with the frames that
 * follow, so a frame sees the input before the assertion runs.
 */
using UnityEngine;
using Xunit;

public class InputTests
{
    static string pages()
    {
        // The two tags open the message window; each later line is one page, so the "page N" in
        // the picture counts how many pages were turned.
        string s = "[init_message]\n[disp_message]\n";
        for (int i = 1; i <= 12; i++)
        {
            s += "page " + i + "\n";
        }
        return s;
    }

    static TestGame start(bool mobile = false)
    {
        TestGame game = new TestGame();
        // Set before game.start so the game starts in mobile mode; every test sets it here, so the
        // last test's value never carries over.
        Application.isMobilePlatform = mobile;
        game.start(pages());
        game.run(60);
        return game;
    }

    static void key(TestGame game, KeyCode k, int frames = 1)
    {
        Host.KeyDown(k);
        game.run(frames);
    }

    static void touch(TestGame game, int fingers, float dy = 0)
    {
        Touch[] touches = new Touch[fingers];
        for (int i = 0; i < fingers; i++)
        {
            // A nonzero dy marks every finger as moving by that vertical delta; otherwise the
            // fingers stay still. touch(game, 0) passes an empty array, which the mobile test uses
            // after each gesture.
            touches[i].phase = dy != 0 ? TouchPhase.Moved : TouchPhase.Stationary;
            touches[i].deltaPosition = new Vector2(0, dy);
        }
        Host.Touches(touches);
        game.run(1);
    }

    [Fact]
    public void ShiftHeldAndSkipModeTurnPagesEveryOtherFrame()
    {
        TestGame game = start();
        // Shift is held for 4 frames and then released; page 3 shows afterwards, two turns past
        // page 1.
        Host.KeyHold(KeyCode.LeftShift, true);
        game.run(4);
        Host.KeyHold(KeyCode.LeftShift, false);
        game.run(60);
        Assert.Contains("| page 3", game.picture);
        // The second F press, 4 frames after the first, ends skip mode; otherwise 60 frames would
        // run far past page 5.
        key(game, KeyCode.F, 4);
        key(game, KeyCode.F, 60);
        Assert.Contains("| page 5", game.picture);
    }

    [Fact]
    public void AutoModeTurnsADrawnPageAfterAPause()
    {
        TestGame game = start();
        // With A on, drawn page 1 still shows 80 frames later and turns after 40 more; a second A
        // press keeps page 2 for 200 frames, so it turns auto mode off.
        key(game, KeyCode.A, 80);
        Assert.Contains("| page 1", game.picture);
        game.run(40);
        Assert.Contains("| page 2", game.picture);
        key(game, KeyCode.A, 200);
        Assert.Contains("| page 2", game.picture);
    }

    [Fact]
    public void TheLogShowsEarlierPagesAndRightClickBringsThePageBack()
    {
        TestGame game = start();
        game.click(30);
        game.click(30);
        // Two clicks have reached page 3; H opens the log at its newest entry, page 2, and wheel
        // -1 and +1 step one entry back and forward.
        key(game, KeyCode.H);
        Assert.Contains("| page 2", game.picture);
        Host.Wheel(-1);
        game.run(1);
        Assert.Contains("| page 1", game.picture);
        Host.Wheel(1);
        game.run(1);
        Assert.Contains("| page 2", game.picture);
        // Button 1 is the right button: it leaves the log and brings page 3 back, and the next
        // click turns to page 4.
        Host.MouseDown(1);
        game.run(30);
        Assert.Contains("| page 3", game.picture);
        game.click(30);
        Assert.Contains("| page 4", game.picture);
    }

    [Fact]
    public void RightClickEntersAndLeavesTheMenuMode()
    {
        TestGame game = start();
        Host.MouseDown(1);
        game.run(1);
        Assert.True(game.main.menuVisible);
        // While the menu is visible, the click does not turn the page; after the second right
        // click leaves the menu, the click turns to page 2.
        game.click(30);
        Assert.Contains("| page 1", game.picture);
        Host.MouseDown(1);
        game.run(1);
        game.click(30);
        Assert.Contains("| page 2", game.picture);
    }

    [Fact]
    public void OnMobileTapsAndGesturesDriveTheReader()
    {
        TestGame game = start(true);
        game.click(30);
        Assert.Contains("| page 2", game.picture);
        // Four frames of three fingers followed by a lift turn two pages within 30 frames, from 2
        // to 4.
        for (int i = 0; i < 4; i++)
        {
            touch(game, 3);
        }
        touch(game, 0);
        game.run(30);
        Assert.Contains("| page 4", game.picture);
        // A one-finger drag with dy 40 goes back to page 3, and a one-frame tap returns to page 4.
        touch(game, 1);
        touch(game, 1, 40);
        touch(game, 0);
        Assert.Contains("| page 3", game.picture);
        game.click(1);
        Assert.Contains("| page 4", game.picture);
        // One finger, then two fingers, then a lift: within 100 frames the reader reaches page 5.
        touch(game, 1);
        touch(game, 2);
        touch(game, 0);
        game.run(100);
        Assert.Contains("| page 5", game.picture);
        // the momentum of an upright swipe dies down once the finger lifts
        touch(game, 1);
        touch(game, 1, -20);
        touch(game, 0);
        game.run(400);
        // 400 frames after the -20 swipe, the wheel delta must lie within 0.5 of zero.
        Assert.InRange(game.main.input.wheelDelta(), -0.5f, 0.5f);
    }
}
