/*
 * Runs message scenarios and checks the printed picture and the log: page turns, finishing a typed
 * page, ruby and backchar edits, window and name switching, wait events, and wrapping with
 * kinsoku. The parser and the calculator are called directly, without a game. The last test
 * switches the thread culture to German and puts the old one back in finally, so later tests keep
 * it.
 */
using System.Globalization;
using System.Threading;
using ANovel;
using Xunit;

public class ScenarioTests
{
    /// <summary>
    /// Most scenarios begin with these two lines to open message window 0.
    /// </summary>
    const string window = "[init_message]\n[disp_message]\n";

    [Fact]
    public void ClicksAdvanceTheScenarioPageByPage()
    {
        TestGame game = new TestGame().start(window + "Hello[r]world\nnext page\n");
        game.run(120);
        Assert.Contains("SysLayers/message0/text", game.picture);
        // [r] breaks the row inside one page; the log keeps the raw line with its tag.
        Assert.Contains("| Hello\n    | world", game.picture);
        game.click(120);
        Assert.Contains("| next page", game.picture);
        Assert.DoesNotContain("Hello", game.picture);
        Assert.Equal("Hello[r]world", game.main.log.data[0]);
    }

    [Fact]
    public void AClickWhileTypingFinishesThePageWithoutTurningIt()
    {
        TestGame game = new TestGame().start(window + "a long line of text to type\nsecond\n");
        // Typing is still running at 40 frames; the first click completes the page, and only the
        // second turns it.
        game.run(40);
        game.click(2);
        Assert.Contains("| a long line of text to type", game.picture);
        game.click(20);
        Assert.Contains("| second", game.picture);
    }

    [Fact]
    public void ErubyAddsToTheRunningTextAndBackcharOverwritesTheLastCharacterButNotPastTheRowStart()
    {
        // "AB", then backchar, then C gives "AC"; eruby appends D and E follows, giving "ACDE". On
        // the next page, backchar at the page start and right after [r] removes nothing, giving
        // "AB" then "C".
        TestGame game = new TestGame().start(window + "AB[backchar]C[eruby text=D]E\n[backchar]AB[r][backchar]C\n");
        game.run(120);
        Assert.Contains("| ACDE", game.picture);
        game.click(120);
        Assert.Contains("| AB\n    | C\n", game.picture);
    }

    [Fact]
    public void MessageWindowTagsSwitchWindowsAndShowTheName()
    {
        // change_message moves the text to window 1, and storage=ch1 shows the name picture and
        // prefixes the log line with a dispname tag.
        TestGame game = new TestGame().start(window + "first window\n[change_message]\n[disp_message storage=ch1]\nsecond window\n[hide_message]\nhidden\n");
        game.run(120);
        game.click(120);
        Assert.Null(game.line("SysLayers/message0"));
        Assert.Contains("SysLayers/message1 tex=MainTex:s_message", game.picture);
        Assert.Contains("SysLayers/name tex=MainTex:n_ch1", game.picture);
        Assert.Contains("| second window", game.picture);
        Assert.Equal("[dispname name=ch1]second window", game.main.log.curentLine);
        game.click(120);
        Assert.DoesNotContain("SysLayers/message", game.picture);
    }

    [Fact]
    public void AWaitEventHoldsTheScriptUntilItEndsOrIsSkipped()
    {
        // At 35 frames the window is still shown and "after" has not been reached; a click skips
        // the wait.
        TestGame game = new TestGame().start(window + "[hide_message]\n[disp_message]\nafter\n");
        game.run(35);
        Assert.NotNull(game.line("SysLayers/message0"));
        Assert.DoesNotContain("after", game.picture);
        game.click(3);
        game.run(60);
        Assert.Contains("| after", game.picture);
    }

    [Fact]
    public void LongTextWrapsInsideTheWindowKeepingKinsoku()
    {
        // 1280 wide, margins 60: 48 characters of 24px fit on a line.
        string text = new string('x', 47) + "y。z" + new string('x', 46) + "「w";
        // 47 x plus y fill the 48 places. "。" may not start a row, so it stays on the first one. z
        // and 46 x take 47 places, and "「" may not end a row, so it moves down with w.
        TestGame game = new TestGame().start(window + text + "\n");
        game.run(300);
        Assert.Contains("| " + new string('x', 47) + "y。\n", game.picture);
        Assert.Contains("| z" + new string('x', 46) + "\n    | 「w", game.picture);
    }

    [Fact]
    public void ParserSplitsTagsAttributesAndText()
    {
        // [r] becomes a newline inside the text. The quoted value keeps its space and bracket, and
        // the bare flag has an empty value.
        TAGData[] line = ANParser.parserLine("a[r]b[tag x=1 y=\"p q]\" flag]c");
        Assert.Equal(3, line.Length);
        Assert.Equal("a\nb", line[0]["text"]);
        Assert.Equal("tag", line[1]["tag"]);
        Assert.Equal("1", line[1]["x"]);
        Assert.Equal("p q]", line[1]["y"]);
        Assert.Equal(string.Empty, line[1]["flag"]);
        Assert.Equal("c", line[2]["text"]);
    }

    [Fact]
    public void CalculatorKeepsLeftToRightOrderAndItsVariablesAndMethods()
    {
        ANUtility.variables.Clear();
        // Evaluation runs left to right, so 10-2-3 is 5 and 8/2/2 is 2, while * still binds before
        // +, so 2+3*4 is 14.
        Assert.Equal(5, ANUtility.Calculator("10-2-3"));
        Assert.Equal(2, ANUtility.Calculator("8/2/2"));
        Assert.Equal(14, ANUtility.Calculator("2+3*4"));
        // a minus after an operator is a sign
        Assert.Equal(-6, ANUtility.Calculator("2*-3"));
        Assert.Equal(-100, ANUtility.Calculator("100+-200"));
        // The second argument true makes the calculator assign x and return 7; &x then reads it
        // back.
        Assert.Equal(7, ANUtility.Calculator("x=7", true));
        Assert.Equal(10, ANUtility.Calculator("&x+3"));
        Assert.Equal(3, ANUtility.Calculator("&Math.max(1,3)"));
    }

    // loop: && binds tighter than ||; volume: 7\2 is 3, so 3/4; decimals read the same where the decimal mark is a comma.
    [Fact]
    public void ExpressionsInTagValuesBindAndBeforeOrDivideIntegersAndReadDecimalsInAnyLocale()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // The se buffers 1 and 2 print as cameras 2 and 3.
            TestGame game = new TestGame().start("[bgm storage=bgm_1 loop=&1||0&&0 volume=&7\\2/4][se storage=se_1 buf=1 volume=0.5][se storage=se_2 buf=2 volume=&(0.25)*2]\n");
            Assert.EndsWith("volume=0.75 loop playing", game.line("Main Camera[0]"));
            Assert.Contains("volume=0.5 once", game.line("Main Camera[2]"));
            Assert.Contains("volume=0.5 once", game.line("Main Camera[3]"));
        }
        finally
        {
            // Restored even when an assertion fails, so a failure here does not leave the German
            // culture for other tests.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
