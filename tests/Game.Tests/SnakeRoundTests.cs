using System.IO;
using UnityEngine;
using Xunit;

// Snake rounds played from the main menu as the start program does: flying the start line through the apples
// to the orb (a win) or, on the last level, into its rock (a crash).
public class SnakeRoundTests : GameTest
{
    public SnakeRoundTests() { UDPConnection.port = FreePort().ToString(); } // a round hosts its game: off the port other games on this machine share

    public override void Dispose()
    {
        Mode.RemoveAllModes();
        GameController.replayID = null; // a replay viewed
        ArchitectGameplay.activeCameraDirection = CAMERA_DIRECTION.FRONT;
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        UDPConnection.port = "25000";
        base.Dispose();
    }

    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }

    // The lines logged as errors or exceptions while the commands run.
    static string[] Errors(params string[] commands)
    {
        return System.Array.FindAll(Printed(commands).Split('\n'), line => line.StartsWith("Error:") || line.StartsWith("Exception:"));
    }

    [Fact]
    public void ARoundIsWonThroughTheApplesAndOrbKeepsTheHighScoreAndTheNextLevelLoadsThroughTheMap()
    {
        EngineHost.LoadScene("Main Menu");
        StaticShit.architectDummyPrefab.GetComponentsInChildren<FloaterPopulator>(true)[0].nextRingPathTime = float.MaxValue; // no ring path moves the snake past its apples
        Run("wait 3", "click startGame", "wait 5", "click begin", "wait 60", "click ok", "wait 100");
        Assert.Equal(2, SnakeJam.PickupsGot);
        Assert.NotNull(SnakeLevel.curLevel.knots[0].knotCurve.renderer);
        Assert.Same(SnakeLevel.curLevel.getawayOrb.renderer, SnakeJam.me.ptr.target); // the knot's end turns the pointer to the orb
        Assert.Empty(Errors("wait 200")); // the post-game GUI and share buttons are placed
        Assert.True(GameController.RoundOver);
        Assert.Equal(Conclusion.Success, SnakeJam.me.conclusion);
        Assert.True(PlayerPrefs.GetFloat("HighScore") > 0f); // twice the track laid
        Assert.True(HUDScreen.me.snakeVars.continueButton.activeSelf);

        Run("click nextLevel", "wait 10");
        Assert.Same(WorldMapScreen.me, GUIController.me.currentScreen);
        Run("click continue", "wait 10");
        Assert.Same(BeginScreen.me, GUIController.me.currentScreen);
        Assert.Equal("Snake Level 2", SnakeLevel.curLevel.name);

        float high = PlayerPrefs.GetFloat("HighScore");
        Run("click begin", "wait 60", "click ok", "wait 300"); // straight on into the last level's rock
        Assert.True(GameController.RoundOver);
        Assert.Equal(Conclusion.Crashed, SnakeJam.me.conclusion);
        Assert.False(HUDScreen.me.snakeVars.continueButton.activeSelf);
        Assert.Equal(high, PlayerPrefs.GetFloat("HighScore")); // a lower score keeps it
        Run("hold T", "hold U", "hold I", "wait 1"); // the cheat panel, no default next level to unlock
        Assert.Contains("Unlock levels:", EngineHost.GuiShown);
    }

    [Fact]
    public void TheLastLevelsKnotOpensItsOrbAndItsWinShowsTheFinishedDialogWhoseOkLeadsBackToTheFirstLevel()
    {
        EngineHost.LoadScene("Main Menu");
        Assert.Empty(Errors("wait 3", "click startGame", "wait 5", "click begin", "wait 60", "click ok", "wait 300", "click nextLevel", "wait 10", "click continue",
            "wait 10", "click begin", "wait 60", "click ok", "wait 70")); // the knot's apples on the line: its end unlocks the first level
        Assert.True(SnakeLevel.curLevel.isLastLevel);
        Assert.Empty(Errors("mouse 1240 220.7", "wait 13", "mouse 40 220.7", "wait 27", "mouse 1240 220.7", "wait 13", "mouse 640 220.7", "wait 160")); // round the rock, back to the orb
        Assert.Equal(Conclusion.Success, SnakeJam.me.conclusion); // the orb was open
        Assert.Equal(DialogMessages.finishedEasy.title, DialogOverlayScreen.me.titleText.text);

        Assert.Empty(Errors("click ok", "wait 10", "click startGame", "wait 5"));
        Assert.Equal("Snake Level 1", SnakeLevel.curLevel.name);
    }

    [Fact]
    public void ARoundLeftBeforeItsTutorialPopUpShowsItNeitherInTheMenuNorTwiceInTheNextRound()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 5", "click begin", "wait 10", "click pause", "click exitGame", "click ok2", "wait 100");
        Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf, DialogOverlayScreen.me.titleText.text);
        Run("click startGame", "wait 5", "click begin", "wait 60");
        Assert.True(DialogOverlayScreen.me.gameObject.activeSelf);
        Assert.Equal("Gotta go fast.", DialogOverlayScreen.me.titleText.text);
        Run("click ok", "wait 100");
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
    }

    [Fact]
    public void TheFrontCameraRidesTheBallAndARoundWithVRTurnedOffMidwayIsStillWon()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 5");
        Assert.Same(GameController.MyPlayer.archiBall.transform, GameController.me.frontCamera.transform.parent);
        Run("click begin", "wait 60", "click ok", "wait 20", "hold LeftControl", "key O", "wait 20", "key O", "release LeftControl");
        Assert.False(VRController.VRMode);
        Run("wait 300"); // the camera's crash ray meets no track laid before the round
        Assert.Equal(Conclusion.Success, SnakeJam.me.conclusion);
    }

    [Fact]
    public void AfterARoundShareUploadsTheShotAgainPlaysTheLevelAnewAndViewReplayPlaysTheRound()
    {
        string server = DataPath + "-server";
        int port = FreePort();
        Scenes.ServerURL = "http://127.0.0.1:" + port;
        StandInServer.Start(port, server);
        try
        {
            EngineHost.LoadScene("Main Menu");
            Run("wait 100", "click startGame", "wait 5", "click begin", "wait 60", "click ok", "wait 300", "click share_facebook"); // the data service's session registered first
            Until(() => Directory.Exists(server + "/screenshots") && Directory.GetFiles(server + "/screenshots").Length > 0, "a screenshot on the server", 30, () => Run("wait 5"));
            Assert.Equal(DataManager.me.gameSessionHold + ".png", Path.GetFileName(Directory.GetFiles(server + "/screenshots")[0])); // named by the round's game session

            Run("click again", "wait 10");
            Assert.Same(BeginScreen.me, GUIController.me.currentScreen);
            Assert.Equal("Snake Level 1", SnakeLevel.curLevel.name);
            Run("click begin", "wait 300");
            Assert.Equal(Conclusion.Success, SnakeJam.me.conclusion);
            Run("click viewReplay");
            Until(() => PlayRecordingScreen.me && PlayRecordingScreen.me.loaded, "the round's replay", 30, () => Run("wait 5"));
            Assert.Same(PlayRecordingScreen.me, GUIController.me.currentScreen);
        }
        finally { StandInServer.Stop(); }
    }
}
