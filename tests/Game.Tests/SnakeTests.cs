/*
 * Drives the snake game headlessly through the same command strings the start program takes
 * ("wait", "click", "key", "mouse") and checks its screens, pause state, fading knot curves,
 * pop-ups and off-screen pointer. Each test gets its own free UDP port from the constructor.
 * Dispose first clears the static state a round leaves behind (modes, camera direction,
 * connection, port) and only then hands over to the base teardown.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SnakeTests : GameTest
{
    /// <summary>
    /// The camera sits at the origin looking along +z, so the target at (10,0,-10) is behind it and
    /// off to the right.
    /// </summary>
    [Fact]
    public void PointerSitsAtTheScreenEdgeTowardAnOffScreenTargetAndHidesOnceItIsSeen()
    {
        Camera cam = new GameObject("Pointer cam").AddComponent<Camera>();
        GameObject target = GameObject.CreatePrimitive(PrimitiveType.Cube);
        target.transform.position = new Vector3(10, 0, -10);    // behind, to the right
        GameObject arrow = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // The renderer starts off, so the pointer must be what turns it on.
        arrow.renderer.enabled = false;
        PositionIndicator pointer = arrow.AddComponent<PositionIndicator>();
        pointer.target = target.renderer;
        Frames(1);
        Assert.True(arrow.renderer.enabled);
        Vector3 onScreen = cam.WorldToScreenPoint(arrow.transform.position);
        // The pointer lands on the right edge, pulled in by its margin, at half the screen's
        // height; only x and y are compared because z is depth.
        Near(new Vector3(Screen.width - pointer.margin, Screen.height * 0.5f), new Vector3(onScreen.x, onScreen.y), 0.5f);
        // The arrow faces the target's direction from the camera, (10,0,-10) normalized.
        Near(new Vector3(1, 0, -1).normalized, arrow.transform.forward);

        // Straight ahead of the camera, the target is now seen and the pointer hides itself.
        target.transform.position = new Vector3(0, 0, 10);
        Frames(2);
        Assert.False(arrow.renderer.enabled);
    }

    public SnakeTests() { UDPConnection.port = FreePort().ToString(); } // a round hosts its game: off the port other games on this machine share

    /// <summary>
    /// These statics outlive a test, so they must be reset before the next test loads a scene.
    /// </summary>
    public override void Dispose()
    {
        Mode.RemoveAllModes(); // the snake mode's handlers of the static round events, and its turned camera
        ArchitectGameplay.activeCameraDirection = CAMERA_DIRECTION.FRONT;
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        // Puts back the port value the constructor replaced.
        UDPConnection.port = "25000";
        base.Dispose();
    }

    /// <summary>
    /// Runs the commands in order, each one to its end before the next.
    /// </summary>
    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }
    static GUIScreen Current { get { return GUIController.me.currentScreen; } }

    [Fact]
    public void TheWorldMapOpensFromTheBeginScreenAndThePauseMenuAndGoesBackToEach()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 5");
        Assert.Same(BeginScreen.me, Current); // the first level skips the map
        // If no level is current, the conditional yields null and the comparison fails rather than
        // reading a name.
        Assert.Equal("Snake Level 1", SnakeLevel.curLevel ? SnakeJam.curLevelName : null);

        Run("click beginToMap");
        Assert.Same(WorldMapScreen.me, Current);
        Assert.True(WorldMap.me.bgBlocker.activeSelf);
        Assert.Equal("Snake Level 1", WorldMap.selectedLevel.levelName);
        Assert.True(WorldMap.me.continueButton.activeSelf);
        Run("click continue");
        Assert.Same(BeginScreen.me, Current);

        // The round starts, Escape opens the pause menu, and from there the map is entered.
        Run("click begin", "wait 10", "key Escape", "click exitToMap");
        Assert.Same(WorldMapScreen.me, Current);
        // Reached from the pause menu, the map offers the way back but not quitting.
        Assert.True(WorldMapScreen.me.backToMenuButton.activeSelf);
        Assert.False(WorldMapScreen.me.quitGameButton.activeSelf);
        Run("click mapBack");
        Assert.Same(HUDScreen.me, Current);
        // Leaving the map resumes the round, both in the pause flag and in the time scale.
        Assert.False(GameController.GamePaused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AKnotsRowFadesItsCurveInWhileHoveredAndKeepsItOnceClicked()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "mouse 100 100", "wait 200"); // the level's preview of its knots has faded
        SnakeLevelDisplayRow row = BeginScreen.me.snakeBeginScreen.levelRow;
        Material curve = SnakeLevel.curLevel.knots[0].knotCurve.renderer.material;
        Assert.Same(SnakeLevel.curLevel.knots[0].knotCurve, row.knotCurve);
        Assert.Equal(0f, curve.color.a);
        // Picks the deepest camera whose culling mask has the row's layer bit; for layer 8 that
        // bit is 1<<8 = 256.
        Camera cam = System.Linq.Enumerable.First(System.Linq.Enumerable.OrderByDescending(Camera.allCameras, c => c.depth), c => (c.cullingMask & (1 << row.gameObject.layer)) != 0);
        // Puts the pointer on the row's collider as that camera sees it.
        EngineHost.MoveMouse(cam.WorldToScreenPoint(row.collider.bounds.center));
        Frames(60);
        Assert.Equal(1f, curve.color.a);
        Run("mouse 100 100", "wait 60");
        Assert.Equal(0f, curve.color.a);
        // The mouse moves away after the click, so the alpha of 1 shows the click holds the curve
        // in.
        Run("click levelRow", "mouse 100 100", "wait 60");
        Assert.True(row.clicked);
        Assert.Equal(1f, curve.color.a);
    }

    [Fact]
    public void LeavingARowWhoseCurveHasFadedWhileHoveredLeavesItOut()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 200"); // the row comes up under the mouse, then the level's preview fades its curve
        Material curve = SnakeLevel.curLevel.knots[0].knotCurve.renderer.material;
        Assert.Equal(0f, curve.color.a);
        // Checked at once and one frame later, so neither the leave nor a late fade brings the
        // curve back.
        Run("mouse 100 100", "wait 1");
        Assert.Equal(0f, curve.color.a);
        Frames(1);
        Assert.Equal(0f, curve.color.a);
    }

    [Fact]
    public void TheFirstLevelsTutorialPopsUpASecondAfterTheRoundStartsOnlyOnce()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 5", "click begin");
        // The pop-up is not shown the moment the round begins.
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
        Run("wait 60");
        Assert.Equal(DialogMessages.getBarrels.title, DialogOverlayScreen.me.titleText.text);
        Assert.True(GameController.GamePaused);
        Run("click ok");
        Assert.False(GameController.GamePaused);
        var again = new GameObject("again"); // the same pop-up in a later level
        // Kept inactive so its name and once-only flag are set before the component first runs.
        again.SetActive(false);
        again.AddComponent<DisplayDialog>().dialogName = "getBarrels";
        again.GetComponent<DisplayDialog>().onlyShowOnce = true;
        again.SetActive(true);
        Frames(1);
        // Having been seen already, the once-only dialog removes its own component.
        Assert.Null(again.GetComponent<DisplayDialog>());
    }

    [Fact]
    public void TheArchitectsFloatersGrowInToTheirFullSize()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 5", "click begin", "wait 60");
        Floater[] grown = Object.FindObjectsOfType<Floater>().Where(f => f.transform.parent && f.transform.parent.name == "Obstacle container").ToArray();
        Assert.NotEmpty(grown);
        // Each floater's x scale reaches its target and overshoots it by at most 0.1.
        Assert.All(grown, f => Assert.InRange(f.transform.localScale.x, f.targetSize, f.targetSize + 0.1f));
    }
}
