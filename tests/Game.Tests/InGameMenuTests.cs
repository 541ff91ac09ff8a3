// The "TedBrush" level as the start program builds it, started on its own: the architect is picked on the
// role screen and the round begun with Return; then the pause menu, settings, VR settings, dialogs and the
// rear view, clicked the game's own way.
using UnityEngine;
using Xunit;

public class InGameMenuTests : GameTest
{
    /// <summary>
    /// Each test starts on the role screen of the free-flight level with the architect picked but
    /// the round not begun; tests that need the round call StartRound.
    /// </summary>
    public InGameMenuTests()
    {
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.FREEFLY; // the free flight with its rear view (the tunnel race has none), whatever an earlier test picked
        EngineHost.LoadScene("TedBrush");
        // Three frames let the role screen come up before the architect is clicked.
        Frames(3);
        Run("click architect");
    }

    /// <summary>
    /// Restores the time scale a pause leaves at 0 and disconnects as the local player leaving,
    /// before the base resets the engine.
    /// </summary>
    public override void Dispose()
    {
        Time.timeScale = 1f;
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }
    static GUIScreen Current { get { return GUIController.me.currentScreen; } }

    /// <summary>
    /// Return begins the round; after ten frames the round must be on and the HUD current, which
    /// each caller relies on before its own steps.
    /// </summary>
    static void StartRound()
    {
        Run("key Return");
        Frames(10);
        Assert.True(GameController.RoundOn);
        Assert.Same(HUDScreen.me, Current);
    }

    [Fact]
    public void EscapePausesTheRoundAndEscapeAgainGoesBack()
    {
        StartRound();
        // The cursor is hidden first so the test can see the pause menu show it and leaving the
        // menu hide it again.
        Screen.showCursor = false;
        Run("key Escape");
        Assert.Same(GameMenuScreen.me, Current);
        // The pause menu records the HUD as the screen it came from, which is where the second
        // Escape must return.
        Assert.Same(HUDScreen.me, GameMenuScreen.preMenuScreen);
        Assert.True(Screen.showCursor);
        // In a round with one player the menu stops time and shows the single-player panel only.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameMenuScreen.me.singlePlayerScreen.activeSelf);
        Assert.False(GameMenuScreen.me.multiPlayerScreen.activeSelf);

        // A second Escape returns to the HUD, unpauses and puts the time scale back to 1.
        Run("key Escape");
        Assert.Same(HUDScreen.me, Current);
        Assert.False(GameController.GamePaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Screen.showCursor);
    }

    [Fact]
    public void WithASecondPeerThePauseButtonPausesAndUnpausesEveryone()
    {
        StartRound();
        MultiplayerController.RPC_AddPlayer(default(NetworkPlayer)); // a peer that joined
        Run("key Escape");
        // With a second player the multiplayer panel shows and opening the menu does not pause;
        // only multiPause does, its label flipping between UnPause and Pause.
        Assert.True(GameMenuScreen.me.multiPlayerScreen.activeSelf);
        Assert.False(GameController.GamePaused);
        TextMesh label = GameObject.Find("multiPause").GetComponent<TextMesh>();
        Run("click multiPause");
        Assert.True(GameController.GamePaused);
        Assert.Equal("UnPause", label.text);
        Run("click multiPause");
        Assert.False(GameController.GamePaused);
        Assert.Equal("Pause", label.text);
    }

    [Fact]
    public void LookingBackATapHoldsADropOnTheTrackUnderThePointerAndReleaseLetsItGo()
    {
        StartRound();
        Frames(150); // mana for a sticker
        // The rear view turns the architect's camera back and inverts the ball's relative
        // steering.
        Run("click rearView");
        Assert.Equal(CAMERA_DIRECTION.BACK, ArchitectGameplay.activeCameraDirection);
        Assert.True(GameController.MyPlayer.archiBall.invertRelative);
        Camera rear = GameController.me.reverseCamera;
        // A wide flat cube on the terrain layer, 50 units in front of the rear camera and turned
        // with it, so a ray from the pointer hits it.
        GameObject track = GameObject.CreatePrimitive(PrimitiveType.Cube); // the track behind
        track.layer = LayerNames.TERRAIN_LAYER_NUM;
        track.transform.position = rear.transform.position + rear.transform.forward * 50f;
        track.transform.localScale = new Vector3(500f, 500f, 1f);
        track.transform.rotation = rear.transform.rotation;
        // Mana is read after the track is placed and just before the drop, for the cost check at
        // the end.
        float mana = ArchitectGameplay.me.dropMana[DROP_TYPE.STICKER];

        Vector3 pointer = new Vector3(800f, 450f, 0f);
        EngineHost.MoveMouse(pointer);
        // Holding the button two frames spawns the sticker; while held its collider is off and it
        // sits within 0.1 of where the pointer's ray through the rear camera meets the terrain.
        EngineHost.Press(KeyCode.Mouse0);
        Frames(2);
        GameObject held = GameObject.Find("Sticker1-Coral(Clone)");
        Assert.False(held.collider.enabled);
        RaycastHit hit;
        Assert.True(Physics.Raycast(rear.ScreenPointToRay(pointer), out hit, Mathf.Infinity, LayerNames.TERRAIN_LAYER_MASK));
        Near(hit.point, held.transform.position, 0.1f);
        // Letting go turns the collider back on; the range of mana - 1 to mana - 0.9 allows a cost
        // of 1 with up to 0.1 grown back over the frames.
        EngineHost.Release(KeyCode.Mouse0);
        Frames(2);
        Assert.True(held.collider.enabled);
        Assert.InRange(ArchitectGameplay.me.dropMana[DROP_TYPE.STICKER], mana - 1f, mana - 0.9f); // paid, while mana grows
    }

    [Fact]
    public void VRModeInARoundPutsTheHeadsetOnTheArchitectAndOffBringsTheFrontCameraBack()
    {
        StartRound();
        // VR turned on from the in-round settings hides the front camera and puts the headset
        // camera under the player's dummy.
        Run("click pause", "click settings", "click VRMode");
        Assert.True(VRController.VRMode);
        Camera front = GameController.me.frontCamera;
        Assert.False(front.gameObject.activeSelf);
        Assert.Same(GameController.MyPlayer.dummy.transform, VRController.me.ovrCamera.parent);
        Run("click VRMode"); // through an eye camera
        Assert.False(VRController.VRMode);
        Assert.True(front.gameObject.activeSelf);
        // With VR off the front camera is active again and parented to the architect's ball.
        Assert.Same(GameController.MyPlayer.archiBall.transform, front.transform.parent);
    }

    [Fact]
    public void ARunnerOnTheTrackJumpsOnATap()
    {
        // The level is loaded again so the runner can be picked instead of the constructor's
        // architect; hasSetup is cleared for the reload.
        GameController.hasSetup = false;
        EngineHost.LoadScene("TedBrush");
        Frames(3);
        Run("click runner");
        StartRound();
        TBChar runner = GameController.MyPlayer.character;
        GameObject track = GameObject.CreatePrimitive(PrimitiveType.Cube); // the track under the runner
        track.layer = LayerNames.TERRAIN_LAYER_NUM;
        // A 20 by 20 cube 1.4 units under the runner on the terrain layer; 200 frames let the
        // runner land on it.
        track.transform.position = runner.transform.position + Vector3.down * 1.4f;
        track.transform.localScale = new Vector3(20f, 1f, 20f);
        Frames(200);
        Assert.True(runner.onGround);
        track.transform.position += Vector3.right * 30f; // off its edge without a jump: no longer on the ground
        Frames(1);
        Assert.False(runner.onGround);
        // Moved back under the runner for one frame before the tap.
        track.transform.position -= Vector3.right * 30f;
        Frames(1);

        // A tap in mid-screen, pressed for one frame and then released, must leave the ground, set
        // falling and play the jump sound.
        EngineHost.MoveMouse(new Vector3(800f, 450f, 0f));
        EngineHost.Press(KeyCode.Mouse0);
        Frames(1);
        EngineHost.Release(KeyCode.Mouse0);
        Assert.False(runner.onGround);
        Assert.True(runner.falling);
        Assert.True(AudioContainer.Jump.isPlaying);
    }

    [Fact]
    public void PauseMenuMutesAsksBeforeExitAndRestartsTheLevel()
    {
        StartRound();
        Run("click pause");
        Assert.Same(GameMenuScreen.me, Current);
        // The mute state is read first so the test holds either way: one click flips it, and the
        // label then names the opposite action.
        bool muted = AudioContainer.Muted;
        Run("click mute");
        Assert.Equal(!muted, AudioContainer.Muted);
        Assert.Equal(muted ? "Mute" : "Unmute", GameMenuScreen.me.muteText.text);

        // Exit must ask first with the reset confirmation; cancel closes the dialog and the round
        // stays paused at time scale 0.
        Run("click exitGame");
        Assert.True(DialogOverlayScreen.me.gameObject.activeSelf);
        Assert.Equal(DialogMessages.confirmResetGame.title, DialogOverlayScreen.me.titleText.text);
        Run("click cancel");
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        GameMenuScreen before = GameMenuScreen.me;
        // Restart reloads the game level: a new pause menu instance, the begin screen current, the
        // round not started and time running again.
        Run("click restart", "wait 3");
        Assert.NotSame(before, GameMenuScreen.me);
        Assert.Equal(LevelNames.gameLevel, Application.loadedLevelName);
        Assert.Same(BeginScreen.me, Current);
        Assert.False(GameController.RoundStarted);
        Assert.Equal(1f, Time.timeScale);

        Run("click beginPause", "click exitGame", "click ok2", "wait 3"); // reset and leave
        Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);
        // Leaving resets the current level to the world map's first level.
        Assert.Same(WorldMap.me.firstLevel, SnakeJam.curLevelData);
    }

    [Fact]
    public void SettingsFlipInvertRollAndUnpauseOnLeaving()
    {
        StartRound();
        Run("key Escape", "click settings");
        Assert.Same(SettingsScreen.me, Current);
        Assert.True(SettingsScreen.me.nguiUIRoot.activeSelf);
        bool invert = PlayerController.invertRoll;
        // The toggle flips invertRoll, saves 1 for on and 0 for off, and the label shows the new
        // state.
        Run("click invertRoll");
        Assert.Equal(!invert, PlayerController.invertRoll);
        Assert.Equal(invert ? 0 : 1, PlayerPrefs.GetInt("InvertRoll"));
        Assert.Equal("Invert roll: " + (invert ? "Off" : "On"), SettingsScreen.me.controllerSettings.invertRollText.text);

        // NGUI's widgets, clicked through their camera: the toggles flip, the slider takes the mouse's place.
        bool invertY = PlayerController.invertVerticalMovement;
        Run("click invertY", "click showMouseAsJoystick", "click mouseSensitivity");
        Assert.Equal(!invertY, PlayerController.invertVerticalMovement);
        Assert.Equal(1, PlayerPrefs.GetInt("showMouseEmulatedJoystick"));
        Assert.Equal(4f, PlayerController.mouseSensitivity); // the middle
        // The upper corner of the slider's collider bounds in screen space through the UI camera;
        // dragging there must give a sensitivity of 7.
        Vector3 end = UICamera.currentCamera.WorldToScreenPoint(SettingsScreen.me.mouseSensitivitySlider.collider.bounds.max);
        Run("hold Mouse0", "mouse " + end.x + " " + end.y, "release Mouse0");
        Assert.Equal(7f, PlayerController.mouseSensitivity);
        // Back returns to the pause menu with the NGUI root hidden and the game unpaused, and the
        // sensitivity of 7 is saved.
        Run("click settingsBack");
        Assert.Same(GameMenuScreen.me, Current);
        Assert.False(SettingsScreen.me.nguiUIRoot.activeSelf);
        Assert.False(GameController.GamePaused);
        Assert.Equal(7f, PlayerPrefs.GetFloat("MouseSensitivity"));
    }

    [Fact]
    public void VRSettingsDragTheGuiDepthAndSaveAndRestorePrefs()
    {
        // VR settings are opened from the begin screen, before any round, and the depth slider
        // must start at the current depth.
        Run("click beginPause", "click settings", "click VRSettings");
        Assert.Same(VRSettingsScreen.me, Current);
        SlideBar depth = VRSettingsScreen.me.guiDepth;
        Assert.Equal(VRController.me.VRCameraDepth, depth.GetAbstractValue(), 3);

        // Drag the knob to the bar's right end: the depth follows while held.
        Camera cam = GUIController.me.orthoCam;
        Vector3 knob = cam.WorldToScreenPoint(depth.sliderButton.collider.bounds.center);
        EngineHost.MoveMouse(knob);
        EngineHost.Press(KeyCode.Mouse0);
        Frames(2);
        // The pointer goes 50 pixels past the bar's right end, which must still set the depth to
        // 20 while the knob is held.
        EngineHost.MoveMouse(cam.WorldToScreenPoint(depth.transform.TransformPoint(depth.maxPosition)) + Vector3.right * 50f);
        Frames(2);
        Assert.Equal(20f, VRController.me.VRCameraDepth, 3);
        EngineHost.Release(KeyCode.Mouse0);
        Frames(2);
        // After the release the knob no longer counts as held.
        Assert.False(depth.sliderButton.held);

        // Save writes the depth and the IPD to the prefs and applies the IPD to the headset
        // camera.
        VRSettingsScreen.me.ipd.SetSliderAbstractValue(0.07f);
        Run("click save");
        Assert.Equal(20f, PlayerPrefs.GetFloat("VRguiDepth"), 3);
        Assert.Equal(0.07f, PlayerPrefs.GetFloat("VRipd"), 3);
        float ipd = 0f;
        VRController.me.ovrCamera.GetComponent<OVRCameraController>().GetIPD(ref ipd);
        Assert.Equal(0.07f, ipd, 3);

        // Restore must put both sliders back to the saved 20 and 0.07.
        depth.SetSliderAbstractValue(5f);
        VRSettingsScreen.me.ipd.SetSliderAbstractValue(0.05f);
        Run("click restore");
        Assert.Equal(20f, depth.GetAbstractValue(), 3);
        Assert.Equal(0.07f, VRSettingsScreen.me.ipd.GetAbstractValue(), 3);
    }

    [Fact]
    public void ADialogInASinglePlayerRoundPausesUntilOk()
    {
        StartRound();
        // A dialog in a single-player round pauses it after one frame.
        DialogOverlayScreen.ShowDialog(new DialogMessage { title = "Note", message = "Hello" });
        Frames(1);
        Assert.True(GameController.GamePaused);
        Assert.Equal("Hello", DialogOverlayScreen.me.dialogText.text);
        // Escape while the dialog is up leaves the HUD current; only ok hides the dialog and
        // unpauses.
        Run("key Escape");
        Assert.Same(HUDScreen.me, Current);
        Run("click ok");
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
        Assert.False(GameController.GamePaused);
    }

    [Fact]
    public void RearViewSwapsTheCamerasOnceAClick()
    {
        StartRound();
        // Each click swaps which of the two cameras has the higher depth, and so which is drawn on
        // top.
        Run("click rearView");
        Assert.Equal(CAMERA_DIRECTION.BACK, ArchitectGameplay.activeCameraDirection);
        Assert.True(GameController.me.reverseCamera.depth > GameController.me.frontCamera.depth);
        Run("click rearView");
        Assert.Equal(CAMERA_DIRECTION.FRONT, ArchitectGameplay.activeCameraDirection);
        Assert.True(GameController.me.frontCamera.depth > GameController.me.reverseCamera.depth);
    }

    [Fact]
    public void LoadingScreenShowsAndLoadsTheLevel()
    {
        // LoadLevel shows the loading screen at once, and the main menu is loaded and current
        // within one frame.
        LoadingScreen.LoadLevel(LevelNames.mainMenu);
        Assert.Same(LoadingScreen.me, Current);
        Assert.True(LoadingScreen.me.gameObject.activeSelf);
        Frames(1);
        Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);
        Assert.Same(MM_MainScreen.me, Current);

        // Asking for the game level from the main menu leaves the main menu loaded after one
        // frame.
        LoadingScreen.LoadLevel(LevelNames.gameLevel);
        Frames(1);
        Assert.Equal(LevelNames.mainMenu, Application.loadedLevelName);
    }

    [Fact]
    public void PauseBeforeTheRoundKeepsTimeRunningAndLeavesTheBeginScreen()
    {
        // Pausing before the round records the begin screen as the screen to go back to and keeps
        // the time scale at 1.
        Run("click beginPause");
        Assert.Same(GameMenuScreen.me, Current);
        Assert.Same(BeginScreen.me, GameMenuScreen.preMenuScreen);
        Assert.Equal(1f, Time.timeScale);
        Run("click resume");
        Assert.Same(BeginScreen.me, Current);
    }

    [Fact]
    public void ArenaBoundsToggleHidesTheArenaAtFirstAndShowsItOnAClick()
    {
        // The arena volume starts hidden; each click on arenaBounds toggles it, the button turning
        // green while it is shown.
        Run("click beginPause", "click settings");
        GameObject arena = ArenaVolume.me.gameObject;
        Assert.False(arena.activeSelf);
        Run("click arenaBounds");
        Assert.True(arena.activeSelf);
        Assert.Equal(Color.green, GameObject.Find("arenaBounds").renderer.material.color);
        Run("click arenaBounds");
        Assert.False(arena.activeSelf);
    }

    [Fact]
    public void SettingsLeftOutsideASnakeRoundStillSaveTheSensitivity()
    {
        // Without a round begun, clicking the middle of the slider and leaving settings still
        // saves 4.
        Run("click beginPause", "click settings", "click mouseSensitivity", "click settingsBack");
        Assert.Same(GameMenuScreen.me, Current);
        Assert.Equal(4f, PlayerPrefs.GetFloat("MouseSensitivity"));
    }

    [Fact]
    public void VRSettingsOpenAndSaveWithoutAVRCamera()
    {
        // Both opening VR settings and saving must go through with no headset camera set.
        VRController.me.ovrCamera = null; // a rig without the headset's camera
        Run("click beginPause", "click settings", "click VRSettings", "click save");
        Assert.Same(VRSettingsScreen.me, Current);
    }

    [Fact]
    public void TheIpdFollowsItsKnobOnlyWhileDragged()
    {
        Run("click beginPause", "click settings", "click VRSettings");
        var ovr = VRController.me.ovrCamera.GetComponent<OVRCameraController>();
        // Setting the slider's value directly, with no drag, must not reach the camera: after
        // three frames the IPD is still 0.06.
        ovr.SetIPD(0.06f);
        VRSettingsScreen.me.ipd.SetSliderAbstractValue(0.075f);
        Frames(3);
        float ipd = 0f;
        ovr.GetIPD(ref ipd);
        Assert.Equal(0.06f, ipd, 4);
    }
}
