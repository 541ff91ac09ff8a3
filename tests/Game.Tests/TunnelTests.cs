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

    [Fact]
    public void TheRunnersCameraTakesItsBallsRoll()
    {
        Play("runner", 200);
        Program.Run("axis Mouse X 2");
        Frames(10);
        Transform ball = GameController.MyPlayer.runnerBall.transform;
        RunnerCameraFollower follower = (RunnerCameraFollower)Object.FindObjectOfType(typeof(RunnerCameraFollower));
        Assert.True(Quaternion.Angle(Quaternion.identity, ball.rotation) > 10f);
        Assert.Equal(ball.rotation, follower.runnerCamera.transform.rotation);
    }

    [Fact]
    public void TheArchitectLeavesDriveBysAtTheTracksEndThatGoWhenTheyRunOffIt()
    {
        Play("architect", 152); // the grace period ends: the first drive-by at once
        Transform driveBy = GameObject.Find("DriveBy 0").transform;
        Assert.Same(GameObject.Find("Drive-By container").transform, driveBy.parent.parent);
        Assert.True(Vector3.Distance(GameController.MainPaver.coreSpline.end.position, driveBy.position) < 30f);
        SLoopController rider = driveBy.parent.GetComponent<DriveBySplineController>();
        Assert.Equal(75f, rider.horizSpeed);
        Frames(300); // faster than the track grows, it runs off its end
        Assert.False(rider);
    }

    [Fact]
    public void ALoneArchitectsAIRunnerIsHandedToTheRunnerAgentController()
    {
        Play("architect", 5);
        Assert.Equal(1, RunnerAgentController.me.numberOfAgents);
        Assert.Same(GameController.MyPlayer, RunnerAgentController.me.player);
        Assert.Equal("RunnerAgentController", RunnerAgentController.me.name);
    }
}
