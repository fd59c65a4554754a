using Xunit;

public class ScenarioTests
{
    [Fact]
    public void ClicksAdvanceTheScenarioPageByPage()
    {
        TestGame game = new TestGame().start("[init_message]\n[disp_message]\nHello[r]world\nnext page\n");
        game.run(120);
        Assert.Contains("| Hello\n    | world", game.picture);
        game.click(120);
        Assert.Contains("| next page", game.picture);
        Assert.DoesNotContain("Hello", game.picture);
    }
}
