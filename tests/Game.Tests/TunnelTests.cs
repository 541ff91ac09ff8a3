// The tunnel race in "TedBrush" as the start program builds it for a tunnel game (GAME_MODE.TUNNEL_JAM): a role
// picked on the role screen, the round begun with Return, the missing role played by the AI.
using System.Linq;
using UnityEngine;
using Xunit;

public class TunnelTests : GameTest
{
    public override void Dispose()
    {
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        UDPConnection.port = "25000";
        base.Dispose();
    }

    static void Play(string role, int frames, GAME_MODE mode = GAME_MODE.TUNNEL_JAM, int framesBeforeBegin = 0)
    {
        UDPConnection.port = FreePort().ToString(); // the level hosts its game: off the port other games on this machine share
        PlayRound(role, mode, frames, framesBeforeBegin);
    }

    // The mouse over an object of the HUD, as the GUI camera sees it.
    static void MouseOver(string name)
    {
        Vector3 point = GUIController.me.perspCam.WorldToScreenPoint(GameObject.Find(name).transform.position);
        Program.Run("mouse " + point.x + " " + point.y);
    }

    [Fact]
    public void TheVrHeadsetTravelsWithTheArchitectsBall()
    {
        Play("architect", 10);
        EngineHost.Press(KeyCode.LeftControl);
        Program.Run("key O");
        EngineHost.Release(KeyCode.LeftControl);
        Transform ball = GameController.MyPlayer.archiBall.transform, headset = VRController.me.ovrCamera;
        Vector3 seat = headset.position - ball.position, start = ball.position;
        Frames(50);
        Assert.True(Vector3.Distance(start, ball.position) > 100f);
        Near(seat, headset.position - ball.position, 2f);
    }

    [Fact]
    public void ALoneRunnersAIArchitectGetsAwayOnTheResultsScreenAndRestartBringsTheBeginScreen()
    {
        Play("runner", 1); // the AI architect eases off to the race's speed (archiSpeed) and flies to the galaxy
        for (int i = 0; i < 2500 && WinScreen.me.winText.text == ""; i++) Frames(1);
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
    public void TheRunnersWKeyBoostsWithItsGraphicsClipsAndSBrakes()
    {
        Play("runner", 200);
        TBChar runner = GameController.MyPlayer.character;
        float saved = runner.speedupSaved;
        Object.Instantiate(TunnelJam.me.runnerPickupVars.pickupPrefab, runner.transform.position, Quaternion.identity); // the race's runner pickup
        Frames(2);
        Assert.Equal(saved + 40f, runner.speedupSaved);
        saved = runner.speedupSaved;
        Animation graphic = GameObject.Find("speedUpGraphic").animation;
        Program.Run("hold W");
        Assert.Equal(TBChar.RUNNER_STATE.BOOST_BURST, runner.curState);
        Assert.Equal("goingDown", graphic.clip.name);
        Assert.Equal(saved - 2.5f, runner.speedupSaved); // the burst's cost
        Until(() => runner.speedupSaved == 0f, "the speed-up used up");
        Program.Run("release W");
        Assert.False(AudioContainer.BoostLoop.isPlaying);
        Assert.Equal(TBChar.RUNNER_STATE.NORMAL, runner.curState);
        Assert.Equal("goingUp", graphic.clip.name);
        Program.Run("hold S");
        Assert.Equal(TBChar.RUNNER_STATE.BRAKING, runner.curState);
        Program.Run("release S");
        Assert.Equal(TBChar.RUNNER_STATE.NORMAL, runner.curState);
    }

    [Fact]
    public void TheArchitectsDropSlowsTheRunnerThatRunsIntoItAndThenLetsItThrough()
    {
        Play("runner", 200);
        TBChar runner = GameController.MyPlayer.character;
        float speed = runner.ball.sc.horizSpeed;
        GameObject drop = (GameObject)Object.Instantiate(GameController.AllTracksDropsData[0][DROP_TYPE.STICKER][0].prefab, runner.transform.position, Quaternion.identity);
        Frames(3);
        Assert.True(drop.collider.isTrigger);
        Assert.True(runner.ball.sc.horizSpeed < Mathf.Max(0f, speed - runner.dropSpeedLoss) + 5f);
    }

    [Fact]
    public void TheArchitectsTapLookingAheadPutsItsDropOnTheTrackUnderIt()
    {
        Play("architect", 200);
        Program.Run("mouse 800 450");
        Frames(20); // the turn the mouse's move gives is over
        GameObject[] before = GameObject.FindObjectsOfType<GameObject>(); // with the drops the architect's bullets made
        Program.Run("hold Mouse0");
        Program.Run("release Mouse0");
        Vector3 laid = GameObject.FindObjectsOfType<GameObject>().Except(before).Single(o => o.name == "Sticker1-Coral(Clone)").transform.position;
        SVertex vertex = GameController.MainPaver.coreSpline.end;
        while (vertex != null && vertex.position != laid) vertex = vertex.previous;
        Assert.NotNull(vertex); // on the track
    }

    [Fact]
    public void TheRaceArchitectsMusicPacesTheAIRunnerAndItsMuteButtonMutesIt()
    {
        Play("architect", 200); // past the 3 s grace period
        MusicalAwesome music = (MusicalAwesome)Object.FindObjectOfType(typeof(MusicalAwesome));
        Assert.Same(GameController.AIPlayers[0].mySC, music.sc);
        Assert.True(music.realSource.isPlaying);
        Assert.Equal(1f / 16f, GameController.MyPlayer.controls.rotationSpeed.z, 4); // the silent spectrum's roll
        RunnerAgentController.me.enabled = false;            // the AI's pack and its character
        GameController.AIPlayers[0].character.enabled = false; // set its speed too
        float speed = music.sc.horizSpeed;
        Frames(1);
        Assert.Equal(music.scDelta, Mathf.Abs(music.sc.horizSpeed - speed), 3); // nudged a step a frame
        Click(100, 35);
        Assert.True(music.realSource.mute);
    }

    [Fact]
    public void SpaceJumpsTheRunnerOffTheTrackAndItLandsBack()
    {
        Play("runner", 300, GAME_MODE.TUNNEL); // behind the architect, on the track
        TBChar runner = GameController.MyPlayer.character;
        Transform ball = GameController.MyPlayer.mySC.transform;
        float standing = runner.transform.position.y - ball.position.y;
        Program.Run("key Space");
        Frames(10);
        Assert.False(runner.onGround);
        Assert.True(runner.transform.position.y - ball.position.y > standing + 3f);
        Frames(100);
        Assert.True(runner.onGround);
        Assert.Equal(standing, runner.transform.position.y - ball.position.y, 0);
    }

    [Fact]
    public void ARunnerFarBehindIsOfferedTheCatchUpAndReturnTakesIt()
    {
        Play("runner", 10);
        ArchitectBall architect = GameController.TheArchitect.archiBall;
        architect.speed = architect.targetSpeed = 400f; // away from the runner
        TBChar runner = GameController.MyPlayer.character;
        for (int i = 0; i < 1000 && System.Array.IndexOf(EngineHost.GuiShown, "[button] check") < 0; i++) Frames(1);
        Assert.True(GameController.MyPlayer.AverageRunnerDist > 1500f);
        Assert.Contains("[button] ex", EngineHost.GuiShown);
        Program.Run("key Return");
        Assert.Equal(TBChar.RUNNER_STATE.BULLET_BILL, runner.curState);
        Assert.Equal(2, runner.livesCount);
        Assert.Equal(runner.bulletBillSpeed, GameController.MyPlayer.mySC.horizSpeed);
    }

    [Fact]
    public void TheArchitectPicksADropFromItsButtonsMenuAndTheDropsBulletsUseItsType()
    {
        Play("architect", 50); // the lobby's race shows the architect's HUD too
        Assert.Equal("Sticker1-Coral", ArchitectGameplay.me.dropSelectedPerType[DROP_TYPE.STICKER].name);
        MouseOver("bulletDrop");
        Program.Run("hold Mouse0");
        Frames(30); // held: its menu opens with the type's other drop
        MouseOver("Bullet2-Skull");
        Program.Run("release Mouse0");
        Assert.Equal("Bullet2-Skull", ArchitectGameplay.me.dropSelectedPerType[DROP_TYPE.BULLET].name);
        Assert.Equal(DROP_TYPE.BULLET, ArchitectGameplay.me.dropTypeSelected);
        Assert.NotNull(GameObject.Find("Bullet1-Bullet")); // the menu now offers the other one
    }

    [Fact]
    public void ARunnerThatCaughtUpWithTheArchitectStaysOnTheTrackAndThrowsTheBulletItTakes()
    {
        Play("runner", 300, GAME_MODE.TUNNEL_JAM, 150); // on the begin screen the runner reaches the track's end
        TBChar runner = GameController.MyPlayer.character;
        Assert.NotNull(GameController.MyPlayer.mySC.groundNode);
        GameObject pickup = (GameObject)Object.Instantiate(TunnelJam.me.runnerPickupVars.pickupPrefab, Vector3.up * 5000f, Quaternion.identity);
        Frames(1);
        pickup.transform.position = runner.transform.position;
        Frames(2);
        Assert.True(runner.nBulletsCollected >= 1);
        var bullet = (RunnerBulletSplineController)Object.FindObjectOfType(typeof(RunnerBulletSplineController));
        Assert.Same(runner, bullet.shooter);
        Assert.Equal(TunnelJam.me.runnerBulletSpeed, bullet.horizSpeed); // toward the architect
    }

    [Fact]
    public void TheRunnersPickupSavesSpeedUpAndItsThirdBulletRidesToTheArchitectAndBecomesAHexagonAheadOfIt()
    {
        Play("runner", 1, GAME_MODE.TUNNEL_JAM, 150); // on the begin screen the runner reaches the track's end
        ArchitectBall architect = GameController.TheArchitect.archiBall; // its start's 250 eases off to the race's speed, slower than a bullet
        TBChar runner = GameController.MyPlayer.character;
        runner.nBulletsCollected = 2;
        float saved = runner.speedupSaved;
        GameObject pickup = (GameObject)Object.Instantiate(TunnelJam.me.runnerPickupVars.pickupPrefab, Vector3.up * 5000f, Quaternion.identity);
        Frames(1);
        pickup.transform.position = runner.transform.position;
        Frames(2);
        Assert.Equal(saved + 40f, runner.speedupSaved);
        var bullet = (RunnerBulletSplineController)Object.FindObjectOfType(typeof(RunnerBulletSplineController));
        Assert.True(bullet.shouldSpawnBigFloater); // the third
        for (int i = 0; i < 500 && GameObject.Find("hexagon(Clone)") == null; i++) Frames(1); // handed on at the track's end, it flies ahead
        Transform hexagon = GameObject.Find("hexagon(Clone)").transform;
        Assert.InRange(hexagon.position.z - architect.transform.position.z, 200f, 220f); // ahead of the architect
        Assert.Equal(4, hexagon.childCount); // two chunks out
        Assert.Null(GameObject.Find("runnerBullet(Clone)"));
    }

    [Fact]
    public void TheArchitectsCoinsLieOnTheTrackAndTheRunnersTenthGivesAShield()
    {
        Play("runner", 200);
        Vector3 coin = GameObject.Find("coin(Clone)").transform.position;
        SVertex vertex = GameController.MainPaver.coreSpline.end;
        while (vertex != null && vertex.position != coin) vertex = vertex.previous;
        Assert.NotNull(vertex); // on the track
        TBChar runner = GameController.MyPlayer.character;
        int coins = runner.nCoinsCollected, shields = runner.shieldCount;
        GameObject prefab = ((PickupSpawner)ArchitectGameplay.me.coinSpawner).pickupPrefabs[0];
        for (int i = 0; i < 10; i++)
        {
            Object.Instantiate(prefab, runner.transform.position, Quaternion.identity);
            Frames(2);
        }
        Assert.Equal(coins + 10, runner.nCoinsCollected);
        Assert.Equal(shields + 1, runner.shieldCount);
        Assert.Equal((coins + 10).ToString(), HUDScreen.me.tunnelRunnerVars.coinText.text);
        Assert.Equal((shields + 1).ToString(), HUDScreen.me.tunnelRunnerVars.shieldText.text);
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
        Assert.True(Quaternion.Angle(ball.rotation, follower.runnerCamera.transform.rotation) < 0.1f); // a set rotation is kept a unit quaternion: equal to the float's rounding
    }

    [Fact]
    public void TheArchitectLeavesDriveBysAtTheTracksEndThatRideItSlowerThanIt()
    {
        Play("architect", 152, GAME_MODE.TUNNEL); // the grace period ends: the first drive-by at once
        Transform driveBy = GameObject.Find("DriveBy 0").transform;
        Assert.Same(GameObject.Find("Drive-By container").transform, driveBy.parent.parent);
        Assert.True(Vector3.Distance(GameController.MainPaver.coreSpline.end.position, driveBy.position) < 30f);
        SLoopController rider = driveBy.parent.GetComponent<DriveBySplineController>();
        Assert.Equal(75f, rider.horizSpeed);
        float behind = Vector3.Distance(GameController.MainPaver.coreSpline.end.position, driveBy.position);
        Frames(300); // slower than the architect, it falls behind the track's end
        Assert.True(Vector3.Distance(GameController.MainPaver.coreSpline.end.position, driveBy.position) > behind + 100f);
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
        Play("architect", 1000, GAME_MODE.TUNNEL); // the AI runner waits at the track's end until the round, then falls behind
        Assert.True(GameController.AIPlayers[0].AverageRunnerDist > 1500f && GameController.AIPlayers[0].AverageRunnerDist != float.PositiveInfinity);
        for (int i = 0; i < 2500 && WinScreen.me.winText.text == ""; i++) Frames(1); // the getaway after 35 s, 1000 ahead; the results after their scroll
        Assert.Same(WinScreen.me, GUIController.me.currentScreen);
        Assert.Same(GameController.MyPlayer, GameController.CurrentRound.winner);
        Assert.Equal("YOU GOT AWAY!", WinScreen.me.winText.text);
    }

    [Fact]
    public void TheArchitectsPickupBeforeTheTracksSecondVertexSendsItsBulletDownTheTrack()
    {
        UDPConnection.port = FreePort().ToString(); // the game it hosts: off the port other games on this machine share
        EngineHost.LoadScene("Main Menu");
        Frames(150);
        Program.Run("click go");
        for (int i = 0; i < 300 && (Application.loadedLevelName != LevelNames.gameLevel || GameController.MainPaver == null || GameController.MainPaver.coreSpline == null); i++) { Frames(1); System.Threading.Thread.Sleep(10); } // the level loads in real time
        Assert.Null(GameController.MainPaver.coreSpline.end.previous); // on the begin screen the track has one vertex yet
        var pickup = (GameObject)Object.Instantiate(TunnelJam.me.archiPickupVars.bulletPickup, GameController.MyPlayer.archiBall.transform.position, Quaternion.identity);
        Frames(3);
        Assert.True(pickup == null); // taken
        Assert.Null(GameObject.Find("archiBullet(Clone)")); // its bullet rode the track, dropped its obstacle and went
    }
}
