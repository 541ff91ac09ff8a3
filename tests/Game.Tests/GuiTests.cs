// The GUI's jobs that fell short, run as the start program runs them: the "Loading" scene, VR clicks and
// layout in the menu, screen switches inside a transition, text fields, the pause menu's dialogs, settings,
// VR settings, dialog sizes and the nine-tile frame's collider; the parts the scenes now hold: the loading
// picture, the debug console, the runner's hotkeys and the HUD's fill bar.
using System.Linq;
using UnityEngine;
using Xunit;

public class GuiTests : GameTest
{
    /// <summary>
    /// Restores the time scale a pause leaves at 0, removes all modes and disconnects as the local
    /// player leaving, before the base resets the engine and deletes the test's data folder.
    /// </summary>
    public override void Dispose()
    {
        Time.timeScale = 1f;
        Mode.RemoveAllModes();
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        base.Dispose();
    }

    /// <summary>
    /// Hands each command to Program.Run in the order given, so a test reads as a script of clicks,
    /// keys and waits.
    /// </summary>
    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }
    static GUIScreen Current { get { return GUIController.me.currentScreen; } }

    /// <summary>
    /// Loads the main menu, lets three frames bring its screens up, then sends O with left Control
    /// held, which must switch VR mode on; Control is released afterwards so it is not still held
    /// for later commands.
    /// </summary>
    static void MenuInVR()
    {
        EngineHost.LoadScene("Main Menu");
        Frames(3);
        EngineHost.Press(KeyCode.LeftControl);
        Run("key O");
        EngineHost.Release(KeyCode.LeftControl);
        Assert.True(VRController.VRMode);
    }

    [Fact]
    public void LoadingSceneLoadsTheMainMenuAndShowsItsPictureInVR()
    {
        // The Loading scene names the main menu as its level at once and has loaded it within two
        // frames.
        EngineHost.LoadScene("Loading");
        Assert.Equal("Main Menu", LoadingScreen.me.levelToLoad);
        Frames(2);
        Assert.Equal("Main Menu", Application.loadedLevelName);

        // Loaded again in VR, the headset camera is active instead of the main camera, and some
        // mesh shows the full-screen texture.
        MenuInVR();
        EngineHost.LoadScene("Loading");
        Assert.True(VRController.me.ovrCamera.gameObject.activeSelf);
        // GameObject.Find returns only active objects, and Object's bool conversion makes this
        // pass only when none is named Main Camera.
        Assert.False(GameObject.Find("Main Camera"));
        Assert.Contains(Object.FindObjectsOfType<MeshRenderer>(), r => r.material && r.material.mainTexture == VRController.me.fullScreenTexture);
        // VR mode is a static flag, so it is switched off before the test ends; the base
        // constructor also clears it by reflection for the next test.
        VRController.VRMode = false;
    }

    [Fact]
    public void VRClicksReachADialogOnTheOtherLayerAndRightItemsStayOnScreen()
    {
        MenuInVR();
        Camera right = GUIController.me.VRRightEye;
        // The settings button's centre, seen through the right eye camera, must fall between half
        // the screen width and the full width.
        float x = right.WorldToScreenPoint(GameObject.Find("settings").collider.bounds.center).x;
        Assert.InRange(x, Screen.width / 2, Screen.width);

        // A dialog over the menu must take the clicks: startGame lies under its box yet the main
        // screen stays current, and only ok hides the dialog.
        DialogOverlayScreen.ShowDialog(new DialogMessage { title = "Note", message = "Hello" });
        Frames(1);
        Run("click startGame"); // under the dialog's box
        Assert.Same(MM_MainScreen.me, Current);
        Run("click ok");
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
        VRController.VRMode = false;
    }

    [Fact]
    public void MainSettingsFieldStopsEditingOnOkAndLabelsFollowFullscreenAndVR()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click settings");
        Assert.Equal("VR Mode: Off", GameObject.Find("VRMode").GetComponent<TextMesh>().text);
        // Going fullscreen must show 1920x1080 after two frames, and Screen.width is 1920 once OK
        // is clicked.
        Run("click fullscreen", "wait 2");
        Assert.Equal("1920x1080", MM_SettingsScreen.me.resolution.text);
        // Clicking the user name field starts text capture; OK must turn TextField.CaptureInput
        // off again.
        Run("click userName", "click settingsOk");
        Assert.False(TextField.CaptureInput);
        Assert.Equal(1920, Screen.width);
    }

    /// <summary>
    /// Starts the game level on its own as the tunnel race, clearing hasSetup and setting the mode
    /// before loading, as PlayRound does.
    /// </summary>
    static void TedBrush()
    {
        GameController.hasSetup = false;
        GameController.gameMode = GAME_MODE.TUNNEL;
        EngineHost.LoadScene("TedBrush");
        Run("wait 3");
    }

    [Fact]
    public void TedBrushOnItsOwnLeavesTheRoleScreenOnceARoleIsPicked()
    {
        TedBrush();
        Assert.Same(RoleSelectScreen.me, Current);
        Assert.False(WaitingScreen.me.gameObject.activeSelf);
        // Picking the runner and pressing Return must close the role screen and make the local
        // player a runner within ten frames.
        Run("click runner", "key Return", "wait 10");
        Assert.False(RoleSelectScreen.me.gameObject.activeSelf);
        Assert.True(GameController.MyPlayer.IsRunner);
        Assert.Contains("[button] C", EngineHost.GuiShown); // the debug console's button

        // Escape on the exit confirmation leaves the pause menu up; VR settings keep the round paused.
        Run("key Escape", "click exitGame", "key Escape");
        Assert.Same(GameMenuScreen.me, Current);
        Run("click cancel", "click settings", "click VRSettings");
        Assert.Same(VRSettingsScreen.me, Current);
        // A time scale of 0 shows the round still paused after going from the pause menu into VR
        // settings.
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void VRSettingsStartFromTheCurrentValuesAndRestoreAppliesTheSavedDepth()
    {
        // The depth is saved before the menu loads, so the value 15 must already be in
        // VRController right after loading.
        PlayerPrefs.SetFloat("VRguiDepth", 15f);
        EngineHost.LoadScene("Main Menu");
        Run("wait 3");
        Assert.Equal(15f, VRController.me.VRCameraDepth);
        var ovr = VRController.me.ovrCamera.GetComponent<OVRCameraController>();
        float before = 0f, after = 0f;
        // Opening VR settings must leave the IPD as it was, to four decimal places.
        ovr.GetIPD(ref before);
        Run("click settings", "click VRSettings");
        ovr.GetIPD(ref after);
        Assert.Equal(before, after, 4);
        // Both the slider and the depth are moved to 5; restore must bring back the saved 15.
        VRSettingsScreen.me.guiDepth.SetSliderAbstractValue(5f);
        VRController.me.VRCameraDepth = 5f;
        Run("click restore");
        Assert.Equal(15f, VRController.me.VRCameraDepth, 3);
    }

    [Fact]
    public void DialogBoxGrowsWithTheMessage()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3");
        DialogOverlayScreen.me.FitBox("one");
        float one = DialogOverlayScreen.me.midSection.localScale.y;
        // Three lines need a taller middle section than one, so its y scale must grow.
        DialogOverlayScreen.me.FitBox("one\ntwo\nthree");
        Assert.True(DialogOverlayScreen.me.midSection.localScale.y > one);
    }

    [Fact]
    public void NineTileResetRefitsItsOneColliderToTheText()
    {
        EngineHost.LoadScene("Main Menu");
        Run("wait 3", "click startGame", "wait 5", "click beginToMap");
        // The level name's frame must keep exactly one BoxCollider after a reset, as wide as the
        // rendered text to three places.
        TextMesh name = WorldMap.me.selectedLevelDisplayVars.levelName;
        Assert.Single(name.GetComponents<BoxCollider>());
        Assert.Equal(name.renderer.bounds.size.x, name.collider.bounds.size.x, 3);
    }

    [Fact]
    public void LoadingPictureIsDrawnFullScreenOutOfVR()
    {
        EngineHost.LoadScene("Loading");
        Frames(1);
        // Out of VR the picture is drawn through the GUI, listed in GuiShown as a texture entry.
        Assert.Contains("[texture] loadingPicture", EngineHost.GuiShown);
    }

    [Fact]
    public void ConsoleButtonOpensTheDebugWindowWhoseButtonsClearAndHideIt()
    {
        TedBrush();
        Click(15, 165);                 // "C" at the window's corner (0, 150)
        ConsoleGUI.DebugLog("hello");
        Frames(1);
        // With the window open the GUI shows exactly its title, its two buttons and the logged
        // line, in that order.
        Assert.Equal(new[] { "Debug Console", "[button] Clear", "[button] Hide Console", "hello" }, EngineHost.GuiShown);
        Click(25, 195);                 // "Clear"
        Assert.DoesNotContain("hello", EngineHost.GuiShown);
        Click(100, 195);                // "Hide Console"
        Frames(1);
        // Hidden again, only the C button is drawn.
        Assert.Equal(new[] { "[button] C" }, EngineHost.GuiShown);
    }

    [Fact]
    public void HudFillBarScalesItsFirstSectionAndItsSectionsShowUpToThePercent()
    {
        PlayRound("runner", GAME_MODE.TUNNEL, 10);
        FillBar fill = HUDScreen.me.GetComponentInChildren<FillBar>();
        GUIBar bar = fill.guiFillBar;
        Assert.Equal(4, bar.fillSections.Count);
        Near(new Vector3(4f, 0.3f, 1f), ((GameObject)bar.fillSections[0]).transform.localScale); // barPercent 1
        // At 0.25 the first section's x scale goes from 4 to 1 and its centre from 0 to (1 - 4) /
        // 2 = -1.5, so its left edge stays at -2.
        fill.barPercent = 0.25f;
        Frames(1);
        Near(new Vector3(1f, 0.3f, 1f), ((GameObject)bar.fillSections[0]).transform.localScale);
        Near(new Vector3(-1.5f, 0f, 0f), ((GameObject)bar.fillSections[0]).transform.localPosition);
        // With four sections and 0.5, the first two are shown and the last two hidden.
        fill.UpdateFillBar(0.5f);
        Assert.Equal(new[] { true, true, false, false }, bar.fillSections.Cast<GameObject>().Select(g => g.renderer.enabled));
    }
}
