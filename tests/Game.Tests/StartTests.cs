using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void MainMenuOpensRunsFramesAnswersScreenAndQuits()
    {
        EngineHost.LoadScene("Main Menu");
        Program.Run("wait 2");
        Assert.Contains("scene: Main Menu", Printed("screen"));
        Program.Run("quit"); // the data service holds the quit for a last sync
        for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) { EngineHost.Step(); System.Threading.Thread.Sleep(1); }
        Assert.True(EngineHost.QuitRequested);
    }
}
