using UnityEngine;
using Xunit;

// Snake rounds played from the main menu as the start program does: flying the start line through the apples
// to the orb (a win) or, on the last level, into its rock (a crash).
public class SnakeRoundTests : GameTest
{
    public override void Dispose()
    {
        Mode.RemoveAllModes();
        ArchitectGameplay.activeCameraDirection = CAMERA_DIRECTION.FRONT;
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }

    [Fact]
    public void ARoundIsWonThroughTheApplesAndOrbKeepsTheHighScoreAndTheNextLevelLoadsThroughTheMap()
    {
        EngineHost.LoadScene("Main Menu");
        StaticShit.architectDummyPrefab.GetComponentsInChildren<FloaterPopulator>(true)[0].nextRingPathTime = float.MaxValue; // no ring path moves the snake past its apples
        Run("wait 3", "click startGame", "wait 5", "click begin", "wait 60", "click ok", "wait 100");
        Assert.Equal(2, SnakeJam.PickupsGot);
        Assert.NotNull(SnakeLevel.curLevel.knots[0].knotCurve.renderer);
        Run("wait 200");
        Assert.True(GameController.RoundOver);
        Assert.Equal(Conclusion.Success, SnakeJam.me.conclusion);
        Assert.True(PlayerPrefs.GetFloat("HighScore") > 0f); // twice the track laid
        Assert.True(HUDScreen.me.snakeVars.continueButton.activeSelf);

        Run("click nextLevel", "wait 10");
        Assert.Same(WorldMapScreen.me, GUIController.me.currentScreen);
        Run("click continue", "wait 10");
        Assert.Same(BeginScreen.me, GUIController.me.currentScreen);
        Assert.Equal("Snake Level 2", SnakeLevel.curLevel.name);

        Run("click begin", "wait 60", "click ok", "wait 300"); // straight on into the last level's rock
        Assert.True(GameController.RoundOver);
        Assert.Equal(Conclusion.Crashed, SnakeJam.me.conclusion);
        Assert.False(HUDScreen.me.snakeVars.continueButton.activeSelf);
    }
}
