// The "Main Menu" GUI as the start program builds it: clicks go the game's own way (GUIController ray casts
// from the screen layer's camera onto each Button's collider).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Every test starts from a freshly loaded Main Menu, and three frames let the loaded scene's
    /// objects start before any assertion reads GUIController's state.
    /// </summary>
    public MenuTests()
    {
        EngineHost.LoadScene("Main Menu");
        Frames(3);
    }

    /// <summary>
    /// Sends a "click &lt;name&gt;" command through Program.Run, so a click reaches the button by
    /// its object name, the same way the command strings passed to Run do.
    /// </summary>
    static void Click(string name) { Program.Run("click " + name); }
    /// <summary>
    /// Runs the commands in the order given, so a sequence such as "type ab" then "key Return" is
    /// one edit.
    /// </summary>
    static void Run(params string[] commands) { foreach (string c in commands) Program.Run(c); }
    /// <summary>
    /// Read fresh on each access, so it shows any switch made by the command just before.
    /// </summary>
    static GUIScreen Current { get { return GUIController.me.currentScreen; } }
    /// <summary>
    /// GameObject.Find returns only active objects, so asking for a hidden object here throws a
    /// NullReferenceException instead of returning null.
    /// </summary>
    static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

    [Fact]
    public void BootShowsTheStartScreenWithTitleAndWiresInactiveScreens()
    {
        Assert.Same(MM_MainScreen.me, Current);
        Assert.True(MM_TitleOverlayScreen.me.gameObject.activeSelf);
        Assert.False(MM_SettingsScreen.me.gameObject.activeSelf);
        // The login screen is wired as the acceptor of its own email field.
        Assert.Same(MM_LoginScreen.me, MM_LoginScreen.me.email.acceptor);
        // The dialog's OK button sits on the ortho HUD layer, the layer whose camera casts the ray
        // for it.
        Assert.Equal(LayerNames.ORTHO_HUD_LAYER_NUM, DialogOverlayScreen.me.okButton.gameObject.layer);
        // The ninth corner size of set 0 is 0.32 x 0.32, the same corner size
        // NineTileFitsNinePlanesToItsCollider measures on a fitted frame.
        Assert.Equal(new Vector3(0.32f, 0.32f, 1f), GUIController.me.allNineTileSets[0].cornerSizes[8]);
        // Find sees only active objects, so null here means no back button is showing on the start
        // screen.
        Assert.Null(GameObject.Find("back"));
    }

    [Fact]
    public void ClickSwitchesScreensAndBackPopsHistory()
    {
        Click("settings");
        Assert.Same(MM_SettingsScreen.me, Current);
        Assert.False(MM_MainScreen.me.gameObject.activeSelf);
        // The back button only shows once there is a screen to go back to.
        Assert.NotNull(GameObject.Find("back"));
        Click("back");
        Assert.Same(MM_MainScreen.me, Current);
        Assert.False(MM_SettingsScreen.me.gameObject.activeSelf);
    }

    [Fact]
    public void AHeldButtonIsLongHeld()
    {
        Click("settings");

        // Looked up after the switch, because Find cannot see the settings OK button while its
        // screen is inactive.
        Button ok = Find<Button>("settingsOk");
        // Aims the pointer at the button's collider centre as the perspective camera projects it,
        // so GUIController's ray hits that collider.
        EngineHost.MoveMouse(GUIController.me.perspCam.WorldToScreenPoint(ok.collider.bounds.center));
        EngineHost.Press(KeyCode.Mouse0);
        Frames(10);
        // After 10 held frames the hold is not long yet; after 20 it is, so the long-hold
        // threshold lies between those two frame counts.
        Assert.False(ok.wasLongHolding);
        Frames(10);
        Assert.True(ok.wasLongHolding);
        // Releasing and stepping a frame ends the press inside this test.
        EngineHost.Release(KeyCode.Mouse0);
        Frames(1);
    }

    [Fact]
    public void OtherMouseButtonsNeedAcceptMoreClicks()
    {
        Button settings = Find<Button>("settings");
        EngineHost.MoveMouse(GUIController.me.perspCam.WorldToScreenPoint(settings.collider.bounds.center));
        // A right button press over "settings" does nothing while acceptMoreClicks is false.
        Run("key Mouse1");
        Assert.Same(MM_MainScreen.me, Current);
        // With acceptMoreClicks set, the same Mouse1 key now counts as a click and switches the
        // screen.
        settings.acceptMoreClicks = true;
        Run("key Mouse1");
        Assert.Same(MM_SettingsScreen.me, Current);
    }

    [Fact]
    public void ToggleFlipsStateAndTexture()
    {
        Click("login");
        // The cast throws if the remember toggle is any other toggle type.
        var remember = (TextureSwapToggle)MM_LoginScreen.me.remember;
        // Off by default: the material shows offState, and each click below flips both the state
        // and the texture.
        Assert.Same(remember.offState, remember.renderer.material.mainTexture);
        Click("remember");
        Assert.True(remember.state);
        Assert.Same(remember.onState, remember.renderer.material.mainTexture);
        Click("remember");
        Assert.False(remember.state);
        Assert.Same(remember.offState, remember.renderer.material.mainTexture);
    }

    [Fact]
    public void TextFieldTakesTypingBackspaceEnterAndTab()
    {
        Click("login");
        TextField email = MM_LoginScreen.me.email, pass = MM_LoginScreen.me.pass;
        // An empty field shows its placeholder "email" in the TextMesh, not its Text.
        Assert.Equal("email", email.GetComponent<TextMesh>().text);
        Click("email");
        // Clicking a field starts editing and sets the static CaptureInput, so key commands go to
        // the field.
        Assert.True(email.Editing && TextField.CaptureInput);
        // "ab" then Backspace leaves "a"; Return commits the text and ends editing.
        Run("type ab", "key Backspace", "key Return");
        Assert.Equal("a", email.Text);
        Assert.False(email.Editing || TextField.CaptureInput); // keys are the game's again (Ctrl+O)
        // Tab after the edit has ended still opens the password field.
        Run("key Tab");
        Assert.True(pass.Editing && TextField.CaptureInput);
        Run("type pw");
        // The password TextMesh shows one asterisk per character, so "pw" shows as "**".
        Assert.Equal("**", pass.GetComponent<TextMesh>().text);
        // Two backspaces remove both characters, leaving Text empty.
        Run("key Backspace", "key Backspace", "key Return");
        Assert.Equal("", pass.Text);
        Click("email");
        // Removing the last character, "a", empties the field, so its placeholder comes back.
        Run("key Backspace", "key Return");
        Assert.Equal("email", email.GetComponent<TextMesh>().text); // emptied: the placeholder again
        pass.next = email; // a ring: Tab moves once a press
        Run("click email", "key Tab");
        // Tab moved editing from email to pass exactly once; the ring did not carry it back to
        // email.
        Assert.True(pass.Editing && !email.Editing);
    }

    [Fact]
    public void LoginKeepsRememberedEmailAndHashedPassword()
    {
        Click("login");
        // Return ends each edit before the next click, and "remember" is clicked once, turning it
        // on, before loginOk.
        Run("click email", "type a@b.c", "key Return", "click password", "type pw", "key Return", "click remember", "click loginOk");
        Assert.Equal("a@b.c", PlayerPrefs.GetString("email"));
        // Only the MD5 string of the password is stored, never "pw" itself.
        Assert.Equal(Utility.MD5String("pw"), PlayerPrefs.GetString("pass"));
        // The length is stored so that a later visit can show that many asterisks without the
        // password.
        Assert.Equal(2, PlayerPrefs.GetInt("passLength"));
        Assert.Equal("a@b.c", UserInfo.email);
    }

    [Fact]
    public void SettingsChangePortAndNameThenReturn()
    {
        // The port is a string, kept so the expected value can be worked out from it.
        string port = UDPConnection.port;
        UserInfo.username = "ann"; // the device's name, shown to be edited
        Click("settings");
        // Two nextPort clicks raise the port by two: 25000 becomes 25002. "bob" typed into the
        // prefilled "ann" is appended, giving "annbob".
        Run("click nextPort", "click nextPort", "click userName", "type bob", "key Return", "click settingsOk");
        Assert.Equal((Convert.ToInt32(port) + 2).ToString(), UDPConnection.port);
        Assert.Equal("annbob", UserInfo.username);
        Assert.Same(MM_MainScreen.me, Current);

        // The fullscreen label shows the state the switch at the frame's end gives.
        Run("click settings", "click fullscreen");
        // Turning fullscreen on also sets the width to 1920.
        Assert.True(Screen.fullScreen);
        Assert.Equal(1920, Screen.width);
        Assert.Equal("Fullscreen", MM_SettingsScreen.me.fullscreen.text);
        Run("click fullscreen");
        Assert.False(Screen.fullScreen);
        Assert.Equal("Windowed", MM_SettingsScreen.me.fullscreen.text);
        Run("click VRSettings");
        Assert.Same(VRSettingsScreen.me, Current);
        Run("click vrBack");
        Assert.Same(MM_SettingsScreen.me, Current);
    }

    [Fact]
    public void GameTypePickAndTunnelStartAServerAndOpenTheLobby()
    {
        // Switches screens directly instead of going through the main screen's button.
        GUIController.SwitchScreen(MM_CreatePlayScreen.me);
        Run("click createTrack", "click snake", "wait 2");
        Assert.Same(MM_Lobby.me, Current);
        // A snake track from createTrack opens the lobby with maxConnections at 1.
        Assert.Equal(1, MultiplayerController.maxConnections);
        Assert.Equal(GAME_MODE.SNAKE_JAM, GameController.gameMode);
        // Leaving the lobby and pressing go starts a tunnel game, which loads the game level and
        // opens BeginScreen.
        Run("click exitLobby", "click go", "wait 2");
        Assert.Equal(GAME_MODE.TUNNEL, GameController.gameMode);
        Assert.True(GameController.hasSetup); // UDPConnection.StartGame ran though the main screen went inactive
        Assert.Equal(LevelNames.gameLevel, Application.loadedLevelName);
        Assert.Same(BeginScreen.me, Current);
    }

    [Fact]
    public void DialogsQueueBlockTheScreenBelowAndRunTheirDelegate()
    {
        bool cleared = false;
        // The second dialog waits in a queue while the first shows.
        DialogOverlayScreen.ShowDialog(new DialogMessage { title = "One", message = "first" });
        DialogOverlayScreen.ShowDialog(new DialogMessage { title = "Two", message = "second", twoButton = true, okButtonDelegate = () => cleared = true });
        Assert.Equal("One", DialogOverlayScreen.me.titleText.text);
        // While a dialog is up, a click on the main screen's startGame changes nothing.
        Click("startGame");
        Assert.Same(MM_MainScreen.me, Current);
        Click("ok");
        Assert.Equal("Two", DialogOverlayScreen.me.titleText.text);
        // "Two" is a two-button dialog, so the single "ok" button is hidden and "ok2" confirms it.
        Assert.Null(GameObject.Find("ok"));
        Click("ok2");
        Assert.True(cleared);
        // Once its delegate has run and the queue is empty, the overlay deactivates.
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
    }

    [Fact]
    public void AHeldPortShowsTheUdpErrorOnceThenPortLocked()
    {
        Network.Disconnect();
        // the event is static: drop the handlers of earlier tests' dialogs
        typeof(UDPConnection).GetField("OnUDPError", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        EngineHost.LoadScene("Main Menu");
        Frames(3);
        // The overlay has been shown and dismissed once before the failure below.
        DialogOverlayScreen.ShowDialog(new DialogMessage { message = "shown once" });
        Click("ok");
        string port = UDPConnection.port;
        // Port 0 makes the OS pick a free port, and the listener holds it so the game's start on
        // that port fails.
        var holder = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, 0);
        holder.Start();
        UDPConnection.port = ((System.Net.IPEndPoint)holder.LocalEndpoint).Port.ToString();
        Click("startGame");
        // The holder and the old port are restored straight after the click, before the asserts,
        // so a failing assert leaves neither behind.
        holder.Stop();
        UDPConnection.port = port;
        Assert.False(Network.isServer);
        // The failure shows exactly two dialogs, a generic error and then portLocked, and after
        // two OKs the overlay is closed.
        Assert.Equal("Some sort of Multiplayer error!", DialogOverlayScreen.me.titleText.text);
        Click("ok");
        Assert.Equal(DialogMessages.portLocked.title, DialogOverlayScreen.me.titleText.text);
        Click("ok");
        Assert.False(DialogOverlayScreen.me.gameObject.activeSelf);
    }

    [Fact]
    public void CharacterScreensPickAModelTintTheChosenSlotAndTurnTheModel()
    {
        Run("show CharacterModelSelectScreen", "wait 1");
        // The Robot clone stands at the position of the "model 1" button.
        Near(Find<Button>("model 1").transform.position, GameObject.Find("Robot(Clone)").transform.position); // each model in its cell
        Run("click model 1", "click colorScreen");
        Assert.Equal("Robot", CharacterModelSelectScreen.me.selectedModel.name);
        Assert.Same(CharacterCustomizationScreen.me, Current);
        // Slot 1 then swatch 2 writes cyan into selectedColours[1] and tints that slot's
        // billboard.
        Run("click slot 1", "click swatch 2");
        Assert.Equal(Color.cyan, CharacterCustomizationScreen.me.selectedColours[1]);
        Assert.Equal(Color.cyan, Find<Button>("slot 1").buttonBillboard.renderer.material.color);
        // Sets the slider value directly; one frame later the model's yaw is 90 degrees, checked
        // to two decimal places.
        CharacterCustomizationScreen.me.selectedModelRotSlider.SetSliderAbstractValue(90f);
        Frames(1);
        Assert.Equal(90f, GameObject.Find("Robot(Clone)").transform.eulerAngles.y, 2);
        Run("click modelSelect");
        Assert.Same(CharacterModelSelectScreen.me, Current);
    }

    [Fact]
    public void InVRModeAClickGoesThroughTheEyeCameraOfItsScreenHalf()
    {
        Run("click settings", "click VRMode");
        Assert.True(VRController.VRMode);
        // VR mode deactivates the perspective camera, so clicks must go through an eye camera.
        Assert.False(GUIController.me.perspCam.gameObject.activeSelf);
        Camera right = GUIController.me.VRRightEye;
        Vector3 ok = right.WorldToScreenPoint(Find<Button>("settingsOk").collider.bounds.center);
        // The right eye projects the OK button onto the right half of the screen, so the press
        // below lands in that half.
        Assert.True(ok.x > Screen.width / 2);
        EngineHost.MoveMouse(ok);
        Frames(1);
        // A raw press and release, a frame apart, still reaches settingsOk, and returning to the
        // main screen shows it was hit through the right eye.
        EngineHost.Press(KeyCode.Mouse0);
        Frames(1);
        EngineHost.Release(KeyCode.Mouse0);
        Frames(1);
        Assert.Same(MM_MainScreen.me, Current);

        Run("click settings", "click VRMode");
        Assert.False(VRController.VRMode);
        Assert.True(GUIController.me.perspCam.gameObject.activeSelf);
        // Turning VR off brings back the perspective camera and deactivates the headset camera.
        Assert.False(VRController.me.ovrCamera.gameObject.activeSelf);
    }

    [Fact]
    public void VRModeKeptIntoTheGameLevelWearsTheHeadsetOnThePlayerFromTheStart()
    {
        Network.Disconnect(); // an earlier test's server
        Run("click settings", "click VRMode", "click settingsOk", "click go", "wait 3");
        Assert.Equal(LevelNames.gameLevel, Application.loadedLevelName);
        // With VR kept on, the headset camera is parented to the player's dummy as soon as the
        // level loads, and the front camera stays off.
        Assert.Same(GameController.MyPlayer.dummy.transform, VRController.me.ovrCamera.parent);
        Assert.False(GameController.me.frontCamera.gameObject.activeSelf);
        Run("click begin", "wait 2");
        Assert.Same(HUDScreen.me, Current);
        // Ctrl+O during the round turns VR off and brings back the front camera.
        Run("hold LeftControl", "key O", "release LeftControl");
        Assert.False(VRController.VRMode);
        Assert.True(GameController.me.frontCamera.gameObject.activeSelf);
        // Leaves the round's server so later tests start without it.
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
    }

    [Fact]
    public void TitleOverlaySwapsSettingsAndLoginForBack()
    {
        Click("login");
        Assert.Same(MM_LoginScreen.me, Current);
        // On the login screen the title overlay hides both corner buttons, and back takes their
        // place.
        Assert.False(MainMenuGUI.me.settingsButton.activeSelf || MainMenuGUI.me.loginButton.activeSelf);
        Click("back");
        Assert.Same(MM_MainScreen.me, Current);
        Assert.True(MainMenuGUI.me.settingsButton.activeSelf && MainMenuGUI.me.loginButton.activeSelf);
        Assert.False(MainMenuGUI.me.backButton.activeSelf);
    }

    [Fact]
    public void ReturnStartsTheSnakeGameAsArchitectWithALoadingDialog()
    {
        Network.Disconnect(); // an earlier test's server
        // Return pressed for one frame on the start screen starts the game with no click.
        EngineHost.Press(KeyCode.Return);
        Frames(1);
        EngineHost.Release(KeyCode.Return);
        // Reads DataManager's private events list by reflection to check that a "StartGame" event
        // was queued.
        var events = (System.Collections.IList)typeof(DataManager).GetField("events", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(DataManager.me);
        Assert.Contains(events.Cast<SuiteEvent>(), e => e.id == "StartGame");
        Assert.Equal(GAME_MODE.SNAKE_JAM, GameController.gameMode);
        Assert.True(Network.isServer && SnakeJam.shouldReset);
        Assert.Equal(PLAYER_TYPE.ARCHITECT, MultiplayerController.MyPlayer.type);
        // The loading dialog shows while the level loads, and three frames later the game level is
        // loaded.
        Assert.Equal(DialogMessages.loading.title, DialogOverlayScreen.me.titleText.text);
        Frames(3);
        Assert.Equal(LevelNames.gameLevel, Application.loadedLevelName);
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT);
        Mode.RemoveAllModes(); // the snake mode's handlers of the static round events, and its turned camera
        // Puts the static camera direction back to FRONT for later tests.
        ArchitectGameplay.activeCameraDirection = CAMERA_DIRECTION.FRONT;
    }

    [Fact]
    public void FoundServersShowJoinWithArrowsByPositionInANineTileFrame()
    {
        // Fills the server list by hand; the event call below stands in for a discovery
        // announcement.
        UDPConnection.serverList["10.0.0.1"] = new ServerData("10.0.0.1", "ann");
        UDPConnection.serverList["10.0.0.2"] = new ServerData("10.0.0.2", "bob");
        MM_MainScreen.me.OnServerListChanged(new ServerEventArgs(SERVER_EVENT.FOUND, "bob"));
        Frames(2);
        GameObject join = MM_MainScreen.me.joinServerButton;
        // The join button shows the first server, ann: the next arrow is shown and the previous
        // arrow hidden.
        Assert.Equal("Join ann", join.GetComponent<TextMesh>().text);
        Assert.True(join.activeSelf && MM_MainScreen.me.nextServerButton.activeSelf);
        Assert.False(MM_MainScreen.me.prevServerButton.activeSelf);
        // The join frame has nine "frame" tiles before the switch and nine after it, not eighteen,
        // so showing another server does not add a second frame.
        Assert.Equal(9, join.transform.Cast<Transform>().Count(t => t.name.StartsWith("frame ")));
        Click("nextServer");
        Assert.Equal("Join bob", join.GetComponent<TextMesh>().text);
        // The button's args carry the chosen server's address.
        Assert.Equal("10.0.0.2", join.GetComponent<Button>().args);
        Assert.True(MM_MainScreen.me.prevServerButton.activeSelf);
        Assert.False(MM_MainScreen.me.nextServerButton.activeSelf);
        Assert.Equal(9, join.transform.Cast<Transform>().Count(t => t.name.StartsWith("frame ")));
        Click("joinServer"); // no remote peers here: the connection fails and the menu stays
        Assert.Same(MM_MainScreen.me, Current);
        UDPConnection.serverList.Clear();
        UDPConnection.Disconnect(DISCONNECTION_EVENT.I_LEFT); // the try forgot the players: no server without its host
    }

    [Fact]
    public void ReplayOpensTheRecordingsAndFeedbackOpensTheFeedbackPage()
    {
        Click("giveFeedback");
        // The feedback button passes the page address to Application.OpenURL, which records it
        // last in openedURLs.
        Assert.Equal("http://www.feedback-site.example/feedback/", Application.openedURLs.Last());
        Click("replay");
        Assert.Same(SelectRecordingScreen.me, Current);
    }

    [Fact]
    public void NineTileFitsNinePlanesToItsCollider()
    {
        var go = new GameObject("framed");
        // A 4 x 2 collider, centred on the origin, spans x -2..2 and y -1..1.
        go.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 0.1f);
        go.AddComponent<NineTile>().Do9Tile();
        Transform[] tiles = go.transform.Cast<Transform>().ToArray();
        Assert.Equal(9, tiles.Length);
        // Tiles are in row order from the top left; a corner tile is 0.32 on each side.
        Near(new Vector3(0.32f, 0.32f, 1f), tiles[0].localScale); // corners: 8 px x 0.04
        // An edge tile is as wide as the width left between two corners: 4 - 2 x 0.32 = 3.36.
        Near(new Vector3(3.36f, 0.32f, 1f), tiles[1].localScale);
        // The centre tile takes what is left in both directions: 3.36 by 2 - 2 x 0.32 = 1.36.
        Near(new Vector3(3.36f, 1.36f, 1f), tiles[4].localScale);
        // A tile's position is its top-left corner: tile 0 sits at the collider's top-left corner
        // (-2, 1).
        Near(new Vector3(-2f, 1f, 0f), tiles[0].position);
        Near(new Vector3(1.68f, -0.68f, 0f), tiles[8].position); // its far corner at (2, -1)
    }

    [Fact]
    public void LoginNextVisitPrefillsAndReusesTheHashAndRememberOffForgetsIt()
    {
        Click("login");
        // loginOk with empty fields just returns to the main screen.
        Click("loginOk"); // nothing typed: harmless
        Assert.Same(MM_MainScreen.me, Current);
        PlayerPrefs.SetInt("remember", 1);
        PlayerPrefs.SetString("email", "a@b.c");
        PlayerPrefs.SetString("pass", "5eb65d433a752f20d1da4eb86c784c8a");
        PlayerPrefs.SetInt("passLength", 6);
        // Reloading the menu makes the login screen read the stored prefs.
        EngineHost.LoadScene("Main Menu");
        Frames(3);
        Click("login");
        Assert.True(MM_LoginScreen.me.remember.state);
        Assert.Equal("a@b.c", MM_LoginScreen.me.email.Text);
        // Six asterisks come from passLength 6; the stored hash is never shown.
        Assert.Equal("******", MM_LoginScreen.me.pass.GetComponent<TextMesh>().text);
        Click("loginOk");
        // loginOk passes the stored hash on unchanged instead of hashing the masked text.
        Assert.Equal("5eb65d433a752f20d1da4eb86c784c8a", UserInfo.hashedPassword);
        Click("login");
        Click("remember");
        Click("loginOk");
        // With remember turned off, loginOk deletes the stored email and hash.
        Assert.False(PlayerPrefs.HasKey("email") || PlayerPrefs.HasKey("pass"));
    }

    [Fact]
    public void ExitQuits()
    {
        Assert.False(GlobalScreen.me.exitButton.activeSelf);
        // Calls the button handler directly, because the exit button is inactive and cannot be
        // clicked.
        GlobalScreen.me.DoButtonUp(GlobalScreen.me.exitButton.GetComponent<Button>());
        for (int i = 0; i < 300 && !EngineHost.QuitRequested; i++) Frames(1); // the data service's last sync first
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void CornerButtonsFollowAResize()
    {
        Camera cam = GUIController.me.perspCam;
        Vector3 before = cam.WorldToScreenPoint(Find<Button>("settings").collider.bounds.center);
        // Unity's screen y counts up from the bottom, so these ranges put the settings button
        // within 100 px of the right edge and 50 px of the top.
        Assert.InRange(before.x, Screen.width - 100, Screen.width);
        Assert.InRange(before.y, Screen.height - 50, Screen.height);
        // The button keeps to the top-right corner of the 800 x 600 window.
        Screen.SetResolution(800, 600, false);
        try
        {
            Frames(2);
            Vector3 after = cam.WorldToScreenPoint(Find<Button>("settings").collider.bounds.center);
            Assert.InRange(after.x, 700, 800);
            Assert.InRange(after.y, 550, 600);
        }
        finally { Screen.SetResolution(1280, 720, false); }
    }

    [Fact]
    public void DecimalChopCutsToPlaces()
    {
        // Two places by default; 0 places cuts "1.9" to "1" without rounding, and text with no
        // point is returned as it is.
        Assert.Equal("1.23", GUIController.DecimalChop("1.23456"));
        Assert.Equal("1", GUIController.DecimalChop("1.9", 0));
        Assert.Equal("12", GUIController.DecimalChop("12"));
    }

    [Fact]
    public void WordWrapBreaksLongTextInANarrowBox()
    {
        TextMesh text = DialogOverlayScreen.me.dialogText;
        var box = new GameObject("narrow").AddComponent<BoxCollider>();
        box.size = new Vector3(2f, 4f, 0.1f);
        // WrapText returns the text that does not fit in the box's height; "" means all of it
        // fits.
        Assert.Equal("", WordWrap.WrapText("a long line of words to wrap", text, box)); // nothing left over
        Assert.Contains("\n", text.text);
        // Newlines and doubled spaces are folded back to single spaces, which gives the input
        // unchanged, so wrapping only adds breaks.
        Assert.Equal("a long line of words to wrap", text.text.Replace("\n", " ").Replace("  ", " ").Trim());
        WordWrap.WrapText("one two three four\nfive\nsix seven", text, box);
        // Breaks already in the text are kept, and none is added beside them.
        Assert.Equal("one two three\nfour\nfive\nsix seven", text.text.Replace(" \n", "\n")); // each break once, no text lost
        WordWrap.WrapText("abcdefghijklmnopqrstuvwxyz", text, box);
        Assert.Equal("abcdefghijklmnopqrstuvwxyz", text.text.Replace("\n", "")); // a word wider than the box is broken
        // Splitting a too-wide word never leaves an empty line.
        Assert.DoesNotContain("\n\n", text.text);
    }
}
