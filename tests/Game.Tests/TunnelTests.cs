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

    static void Play(string role, int frames, GAME_MODE mode = GAME_MODE.TUNNEL_JAM)
    {
        GameController.hasSetup = false;
        GameController.gameMode = mode;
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

    [Fact]
    public void ALoneArchitectsAIRunnerFallsBehindOnTheTrackAndTheArchitectGetsAwayInTheMainMenusTunnel()
    {
        Play("architect", 2000, GAME_MODE.TUNNEL); // the AI runner waits at the track's end until the round, then falls behind
        Assert.True(GameController.AIPlayers[0].AverageRunnerDist > 1000f && GameController.AIPlayers[0].AverageRunnerDist < 2000f);
        for (int i = 0; i < 2500 && WinScreen.me.winText.text == ""; i++) Frames(1); // the getaway after 35 s, 1000 ahead; the results after their scroll
        Assert.Same(WinScreen.me, GUIController.me.currentScreen);
        Assert.Same(GameController.MyPlayer, GameController.CurrentRound.winner);
        Assert.Equal("YOU GOT AWAY!", WinScreen.me.winText.text);
    }

    [Fact]
    public void TheArchitectsPickupBeforeTheTracksSecondVertexSendsItsBulletDownTheTrack()
    {
        EngineHost.LoadScene("Main Menu");
        Frames(150);
        Program.Run("click go"); // on the begin screen the first pickup meets the architect before the track has its second vertex
        bool oneVertex = false;
        ArchitectGameplay.ArchitectTriggerEnterHandler hit = (sender, args) => oneVertex |= GameController.MainPaver.coreSpline.end.previous == null;
        ArchitectGameplay.OnArchitectTriggerEnter += hit;
        for (int i = 0; i < 300 && !oneVertex; i++) { Frames(1); System.Threading.Thread.Sleep(10); } // the level loads in real time
        ArchitectGameplay.OnArchitectTriggerEnter -= hit;
        Assert.True(oneVertex);
        Assert.Null(GameObject.Find("archiBullet(Clone)")); // it rode the track, dropped its obstacle and went
    }
}
