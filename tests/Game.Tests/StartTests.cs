using System;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void MainMenuOpensRunsFramesAnswersScreenAndQuits()
    {
        EngineHost.LoadScene("Main Menu");
        Program.Run("wait 2");
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try { Program.Run("screen"); } finally { Console.SetOut(console); }
        Assert.Contains("scene: Main Menu", output.ToString());
        Program.Run("quit"); // the data service holds the quit for a last sync
        for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) { EngineHost.Step(); System.Threading.Thread.Sleep(1); }
        Assert.True(EngineHost.QuitRequested);
    }
}
