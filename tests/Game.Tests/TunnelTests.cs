// The tunnel race in "TedBrush" as the start program builds it for a tunnel game (GAME_MODE.TUNNEL_JAM): a role
// picked on the role screen, the round begun with Return, the missing role played by the AI.
using UnityEngine;
using Xunit;

public class TunnelTests : GameTest
{
    public override void Dispose()
    {
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    static void Play(string role, int frames)
    {
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.TUNNEL_JAM;
        EngineHost.LoadScene("TedBrush");
        Frames(3);
        Program.Run("click " + role);
        Program.Run("key Return");
        Frames(frames);
    }

    [Fact]
    public void ALoneRunnersAIArchitectGetsAwayOnTheResultsScreenAndRestartBringsTheBeginScreen()
    {
        Play("runner", 1500); // the AI architect flies at the race's speed (archiSpeed) to the galaxy
        Assert.True(GameController.TheArchitect.isAI);
        Assert.Same(WinScreen.me, GUIController.me.currentScreen);
        Assert.Same(GameController.TheArchitect, GameController.CurrentRound.winner);
        Assert.Equal("AI ARCHITECT GOT AWAY!!", WinScreen.me.winText.text);
        Program.Run("click restart");
        for (int i = 0; i < 200 && GUIController.me.currentScreen != BeginScreen.me; i++) { Frames(1); System.Threading.Thread.Sleep(10); } // the level's server comes back in real time
        Assert.Same(BeginScreen.me, GUIController.me.currentScreen);
    }

    [Fact]
    public void TheMouseTurnsTheArchitectAgainstAnAIRunner()
    {
        Play("architect", 200);
        Assert.True(GameController.AIPlayers[0].runnerBall.aiDriven);
        Transform parent = GameController.MyPlayer.archiBall.transform.parent;
        Quaternion before = parent.rotation;
        Program.Run("axis Mouse X 2");
        Frames(10);
        Assert.True(TunnelJam.me.ArchiTurnAngle < 0f);
        Assert.True(Quaternion.Angle(before, parent.rotation) > 10f);
    }
}
