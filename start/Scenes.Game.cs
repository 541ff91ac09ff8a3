// The game level "TedBrush": the round's GameController with its cameras, the sound registry, the shared
// resources and developer switches, the debug console, the arena volume, the VR rig, and the in-game GUI
// root: waiting, role choice, begin, HUD (with its countdown boards, rear view, fill bar and the runner's
// speed-up and brake keys), pause menu, settings (arena toggle, the NGUI widgets with their camera), VR
// settings, loading screen and the dialog overlay.
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    static void GameLevel()
    {
        AudioController();
        new GameObject("StaticShit", typeof(StaticShit));
        new GameObject("DeveloperOptions", typeof(DeveloperOptions));
        new GameObject("ConsoleGUI", typeof(ConsoleGUI)); // the "C" debug window
        GameObject arena = Primitive(PrimitiveType.Cube, "ArenaVolume", null, Vector3.zero); // the arena's bounds, shown by the settings' toggle
        Object.DestroyImmediate(arena.collider);
        arena.AddComponent<ArenaVolume>();
        KeptMultiplayerController();
        TrackDataObject();
        new GameObject("Drive-By container"); // the architect's drive-bys gather here

        Camera front = new GameObject("Main Camera").AddComponent<Camera>();
        front.tag = "MainCamera";
        front.depth = 0.5f;
        front.fieldOfView = 60f;
        front.gameObject.AddComponent<AudioListener>();
        front.gameObject.AddComponent<Bloom>(); // boost effects
        front.gameObject.AddComponent<CameraMotionBlur>();
        Camera reverse = new GameObject("Reverse Camera").AddComponent<Camera>();
        reverse.depth = -0.5f;
        reverse.fieldOfView = 60f;


        // The GameController wakes after the GUI and the game mode's parts, which its set-up uses, and
        // before the parts that use the set-up game (the snake's world map screen, the VR rig).
        var gameGo = new GameObject("GameController");
        gameGo.SetActive(false);
        var game = gameGo.AddComponent<GameController>();
        game.prefabExists = true;
        game.frontCamera = front;
        game.reverseCamera = reverse;
        game.gracePeriod = 3f;
        CameraFollower(game);

        GameObject gui = GameGui(game);
        ReplayParts(gui, game.camFollower);
        TunnelParts(game);
        Music();
        bool snake = GameController.gameMode == GAME_MODE.SNAKE_JAM;
        WorldMapScreen map = snake ? SnakeParts(gui) : null;
        if (!snake) // the campaign's map without its screen: a hidden display, no buttons to show
        {
            GameObject hidden = new GameObject("worldMapDisplay");
            hidden.SetActive(false);
            WorldMap world = WorldMapParts(hidden.transform);
            world.continueButton = world.switchLevelButton = world.bgBlocker;
            world.gameObject.SetActive(true);
        }
        ListButtons(gui);
        gameGo.SetActive(true);
        VRRig(); // after the GUI root and the game, which it sets up when VR mode is on; before the map screen, which shows the cockpit
        if (snake) map.gameObject.SetActive(true);
    }

    // The architect's object: ArchitectParts on the root (its terrain collider and name label), the ball's parent
    // that turns and moves, and the ball with the architect's rules, its trigger, its drive-by spawner and the Builder
    // that paves where it flies.
    static GameObject ArchitectDummy()
    {
        var root = new GameObject("ArchitectDummy");
        root.AddComponent<NetworkView>();
        var parts = root.AddComponent<ArchitectParts>();
        parts.playerName = Text(root.transform, "playerName", "", 0f, 2f);
        parts.terrainCollider = Child(root.transform, "terrainCollider", 0f, 0f).AddComponent<SphereCollider>();
        GameObject parent = Child(root.transform, "architectParent", 0f, 0f);
        root.networkView.observed = root.transform; // the other peers' copies fly where it flies here (the root carries the ball's pose)
        GameObject ball = Child(parent.transform, "architectBall", 0f, 0f);
        parts.paver = Child(ball.transform, "Builder", 0f, 0f).AddComponent<Paver>(); // lays the track behind the ball (the runners' track ends at the architect)
        parts.paver.PaveOnStart = true;
        Primitive(PrimitiveType.Cube, "Car", root.transform, Vector3.zero); // the body, hidden in VR's cockpit
        ball.AddComponent<SphereCollider>().isTrigger = true;
        ball.AddComponent<Rigidbody>().isKinematic = true; // its trigger meets what it flies into
        ball.layer = LayerMask.NameToLayer(LayerNames.ARCHITECT_LAYER);
        parts.archiCollider = ball.transform;
        parts.architect = ball.AddComponent<ArchitectBall>();
        parts.playerName.gameObject.AddComponent<TranslationConstraint>().target = ball.transform; // the label keeps above the flying ball, unturned
        parts.architect.parts = parts;
        parts.architect.acceleration = parts.architect.deceleration = 1f; // to the round's speed in a second or so
        parts.architect.floaterPopulatorParent = Child(ball.transform, "floaterPopulator", 0f, 0f).transform;
        FloaterPopulatorParts(parts.architect.floaterPopulatorParent);
        ball.AddComponent<PickupSpawner>();
        RingPath(ball);
        ball.AddComponent<DriveBySpawner>().prefabs.Add(TunnelPrefab(PrimitiveType.Cube, "driveBy", 5f, "Default", "Obstacle", null)); // hazards left at the track's end
        ball.AddComponent<ArchitectGameplay>().coinSpawner = CoinSpawner(ball.transform);
        var onBall = root.AddComponent<RootOnBall>(); // the root carries the flight: the parent turns and moves the ball
        onBall.ball = ball.transform;
        onBall.ownMotion = new[] { parent.transform };
        return root;
    }

    // The runner's object: RunnerParts on the root (its name label), the ball that rides the track and the
    // character that runs and jumps on it.
    static GameObject RunnerDummy()
    {
        var root = new GameObject("RunnerDummy");
        root.AddComponent<NetworkView>();
        var parts = root.AddComponent<RunnerParts>();
        parts.playerName = Text(root.transform, "playerName", "", 0f, 2f);
        GameObject ball = Child(root.transform, "runnerBall", 0f, 0f);
        parts.sc = ball.AddComponent<SLoopController>();
        parts.sc.horizSpeed = 90f; // the speed the runner runs up to on the track
        parts.runner = ball.AddComponent<RunnerBall>();
        parts.playerName.gameObject.AddComponent<TranslationConstraint>().target = ball.transform; // the label keeps above the ball, unturned
        var character = EngineSound(parts, Child(root.transform, "runnerCharacter", 0f, 0f).AddComponent<TBChar>());
        character.ball = parts.runner;
        GameObject model = Primitive(PrimitiveType.Capsule, "runnerModel", character.transform, Vector3.zero); // blinks when hit
        Object.DestroyImmediate(model.collider);
        character.render = (MeshRenderer)model.renderer;
        Primitive(PrimitiveType.Cube, "Car", root.transform, Vector3.zero); // the body, hidden in VR's cockpit
        var onBall = root.AddComponent<RootOnBall>(); // the root carries the ride: the ball and the character move on their own
        onBall.ball = ball.transform;
        onBall.ownMotion = new[] { ball.transform, character.transform };
        return root;
    }

    static GameObject GameGui(GameController game)
    {
        GameObject root = GuiRoot();

        var waiting = Screen<WaitingScreen>(root, "WaitingScreen", false);
        waiting.startScreen = true;
        Text(waiting.transform, "waitingText", "Waiting for players", 0f, 0f);

        var roles = Screen<RoleSelectScreen>(root, "RoleSelectScreen", false);
        Button(roles, "architect", "Architect", -1.5f, 0f).buttonName = ButtonName.ARCHITECT;
        Button(roles, "runner", "Runner", 1.5f, 0f).buttonName = ButtonName.RUNNER;

        var begin = Screen<BeginScreen>(root, "BeginScreen", false);
        begin.menuButton = Pause(begin, "beginPause");
        begin.goButton = Button(begin, "begin", "Begin", 0f, 0f).gameObject;
        begin.goButton.GetComponent<Button>().buttonName = ButtonName.BEGIN;
        begin.readyContainer = Child(begin.transform, "readyContainer", 0f, -1f);
        Child(Button(begin, "ready", "Ready", 0f, 0f), ButtonName.READY, begin.readyContainer);
        begin.readyMessageText = Text(begin.readyContainer.transform, "readyMessage", "", 0f, -1f);
        begin.readyContainer.SetActive(false);
        begin.waitingForReady = Text(begin.transform, "waitingForReady", "Waiting for the others", 0f, -1f).gameObject;
        begin.waitingForReady.SetActive(false);

        Hud(root, game);
        PauseMenu(root);
        Settings(root);
        VRSettings(root);

        var loading = Screen<LoadingScreen>(root, "LoadingScreen", true);
        Text(loading.transform, "loadingText", "Loading...", 0f, 0f);

        DialogScreen(root);
        FlashPlaneScreen(root);
        WinScreen(root);

        return root;
    }

    static Button Pause(GUIScreen screen, string name)
    {
        Button pause = Button(screen, name, "Pause", 0f, 0f, "pause");
        pause.buttonName = ButtonName.PAUSE;
        Corner(pause, POSITION_X.RIGHT, -0.2f);
        return pause;
    }

    // The HUD: pause and rear-view buttons, the position bar, the tunnel and snake HUD parts (hidden until
    // the role's TransitionIn), the getaway timers and the countdown boards (3, 2, 1, GO).
    static void Hud(GameObject root, GameController game)
    {
        var hud = Screen<HUDScreen>(root, "HUDScreen", false);
        hud.barZ = 5f; // the bar's parts in front of the fullscreen tap, between the GUI camera and it
        Pause(hud, "pause");
        hud.genericBillboard = EngineHost.BuildPrefab(() => GameObject.CreatePrimitive(PrimitiveType.Quad));
        hud.genericText = Text(hud.transform, "genericText", "", 0f, 3f);
        hud.speedBarMax = 10f; // saved speed-up a bar

        hud.rearView = Button(hud, "rearView", "Rear view", -6f, 3.5f, "reverseCamera", typeof(ReverseCameraButton)).gameObject;
        hud.rearView.AddComponent<NineTile>(); // its frame
        var rear = hud.rearView.GetComponent<ReverseCameraButton>();
        rear.buttonName = ButtonName.REVERSECAMERA;
        rear.mainCamera = game.frontCamera;
        rear.reverseCamera = game.reverseCamera;
        game.reverseCamButton = rear;
        game.rearviewGO = hud.rearView;
        // A tap anywhere else on the HUD: the runner jumps, the architect drops.
        GameObject tap = Child(hud.transform, "fullscreen", 0f, 0f);
        tap.transform.localPosition = new Vector3(0f, 0f, 1f);
        tap.AddComponent<BoxCollider>().size = new Vector3(30f, 20f, 0.1f);
        tap.AddComponent<FullscreenButton>().buttonNameString = "fullscreen";

        // A fill bar (its own one section) scaling the first of its four sections to its percent.
        var fill = Child(hud.transform, "fillBar", 6f, 3.5f).AddComponent<FillBar>();
        fill.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 0.3f, 0.1f);
        fill.guiFillBar = Child(fill.transform, "fillBarSections", 0f, 0f).AddComponent<GUIBar>();
        fill.guiFillBar.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 0.3f, 0.1f);
        fill.guiFillBar.numberOfSections = 4;

        GameObject bar = Child(hud.transform, "positionBar", 0f, -4f);
        bar.AddComponent<BoxCollider>().size = new Vector3(10f, 0.3f, 0.1f);
        hud.positionBar = bar.AddComponent<SlideBar>();
        hud.positionBar.numberOfSections = 0;
        hud.positionBar.screen = hud;
        bar.SetActive(false);

        hud.tunnelArchiVars = new HUDScreenTunnelArchiVars { archiGUI = Hidden(hud, "archiGUI") };
        // The architect's phone-control buttons, placed by the HUD when the tunnel architect's part shows.
        hud.centerButton = Button(hud, "center", "Center", 0f, 0f);
        Child(hud.centerButton, ButtonName.CENTER, hud.tunnelArchiVars.archiGUI);
        hud.invertButton = Button(hud, "invert", "Invert", 0f, 0f);
        Child(hud.invertButton, ButtonName.INVERT, hud.tunnelArchiVars.archiGUI);
        hud.archiDropsGUI = Child(hud.tunnelArchiVars.archiGUI.transform, "archiDrops", 0f, 0f).transform;
        hud.trackSelectionGUI = Child(hud.tunnelArchiVars.archiGUI.transform, "trackSelection", 0f, 0f).transform;
        SwitchTrack(hud);
        DropButtons(hud);
        hud.runnerGUI = Hidden(hud, "runnerGUI");
        hud.tunnelRunnerVars = new HUDScreenTunnelRunnerVars
        {
            runnerGUI = hud.runnerGUI,
            letterS = Text(hud.runnerGUI.transform, "letterS", "S", 8.5f, -3.5f).gameObject,
            letterW = Text(hud.runnerGUI.transform, "letterW", "W", 8.5f, -2.5f).gameObject,
            fallenAndCantGetUp = Hidden(hud, "fallenAndCantGetUp"),
            coinText = Text(hud.runnerGUI.transform, "coins", "0", -4f, 3f),
            shieldText = Text(hud.runnerGUI.transform, "shields", "0", -3f, 3f),
            coinsTillShieldText = Text(hud.runnerGUI.transform, "coinsTillShield", "0", -2f, 3f),
        };
        RunnerControls(hud);
        hud.snakeVars = new HUDScreenSnakeVars { snakeGUI = Hidden(hud, "snakeGUI"), ratchetedEmulatedJoystick = Hidden(hud, "emulatedJoystick") };
        EmulatedJoystick(hud.snakeVars.ratchetedEmulatedJoystick);
        TouchParts(hud);
        foreach (string text in new[] { "speedText", "targetSpeedText", "timeText", "nApplesText", "nShieldsText" })
            typeof(HUDScreenSnakeVars).GetField(text).SetValue(hud.snakeVars, Text(hud.snakeVars.snakeGUI.transform, text, "", 0f, 0f));

        // The runner's speed-up gauge, speed dials (one a digit) and the covers over lost lives.
        hud.speedUpOMeterGO = Child(hud.runnerGUI.transform, "speedUpOMeter", 5f, -3f);
        hud.dial1GO = Child(hud.runnerGUI.transform, "dial1", 4f, -3.5f);
        hud.dial2GO = Child(hud.runnerGUI.transform, "dial2", 4.5f, -3.5f);
        hud.dial3GO = Child(hud.runnerGUI.transform, "dial3", 5f, -3.5f);
        hud.lifeCovers = Enumerable.Range(1, 3)
            .Select(i => Primitive(PrimitiveType.Quad, "lifeCover" + i, hud.runnerGUI.transform, new Vector3(-6f + i * 0.5f, -3.5f, 0f))).ToArray();
        hud.runnerGetawayTextContainer = Hidden(hud, "runnerGetaway");
        hud.runnerGetawayTimerText = Text(hud.runnerGetawayTextContainer.transform, "runnerGetawayTimer", "", 0f, 0f);
        hud.archiGetawayTextContainer = Hidden(hud, "archiGetaway");
        hud.archiGetawayTimerText = Text(hud.archiGetawayTextContainer.transform, "archiGetawayTimer", "", 0f, 0f);

        var countdown = hud.gameObject.AddComponent<Countdown>();
        countdown.boards = new[] { "3", "2", "1", "GO" }.Select(n =>
        {
            TextMesh board = Text(hud.transform, "board " + n, n, 0f, 1f);
            board.gameObject.SetActive(false);
            return board.transform;
        }).ToArray();
    }

    // A button moved under a part of its screen that is shown or hidden as a whole.
    static void Child(Button button, ButtonName buttonName, GameObject part)
    {
        button.buttonName = buttonName;
        button.transform.parent = part.transform;
    }

    static GameObject Hidden(GUIScreen screen, string name)
    {
        GameObject go = Child(screen.transform, name, 0f, 0f);
        go.SetActive(false);
        return go;
    }

    static void PauseMenu(GameObject root)
    {
        var menu = Screen<GameMenuScreen>(root, "GameMenuScreen", true);
        Text(menu.transform, "pausedTitle", "Paused", 0f, 3f);
        Button(menu, "resume", "Back to game", 0f, 2f).buttonName = ButtonName.BACK;
        Button mute = Button(menu, "mute", "Mute", 0f, 1f);
        mute.buttonName = ButtonName.MUTE;
        menu.muteText = mute.buttonText;
        Button settings = Button(menu, "settings", "Settings", 0f, 0f);
        settings.buttonName = ButtonName.SETTINGS;
        menu.settingsText = settings.buttonText;
        menu.singlePlayerScreen = Child(menu.transform, "singlePlayer", 0f, 0f);
        Child(Button(menu, "restart", "Restart", 0f, -1f), ButtonName.RESTART, menu.singlePlayerScreen);
        menu.multiPlayerScreen = Child(menu.transform, "multiPlayer", 0f, 0f);
        Child(Button(menu, "multiPause", "Pause", 0f, -1f), ButtonName.PAUSE, menu.multiPlayerScreen);
        Button(menu, "exitGame", "Exit", 0f, -2f).buttonName = ButtonName.EXIT;
    }

    // The in-game settings: invert roll, VR settings and the NGUI widgets (mouse sensitivity slider, invert Y
    // and emulated joystick toggles) calling the screen back on change.
    static void Settings(GameObject root)
    {
        var settings = Screen<SettingsScreen>(root, "SettingsScreen", true);
        Text(settings.transform, "settingsTitle", "Settings", 0f, 3f);
        settings.controllerSettings = new ControllerSettings
        {
            invertOptionsContainer = Child(settings.transform, "invertOptions", 0f, 0f),
            invertRollText = Button(settings, "invertRoll", "Invert roll: On", 0f, 1f).buttonText
        };
        Button(settings, "arenaBounds", "Arena bounds", 0f, 0f, null, typeof(ArenaVolumeToggle));
        settings.VRModeButton = Button(settings, "VRMode", "VR Mode: False", -2.5f, -1f);
        Button(settings, "VRSettings", "VR Settings", 2.5f, -1f);
        Button(settings, "settingsBack", "Back", 0f, -2.5f).buttonName = ButtonName.BACK;

        // NGUI's root, away from the game's world, with its own camera (layer "UI") that takes the mouse.
        settings.nguiUIRoot = new GameObject("UI Root");
        settings.nguiUIRoot.transform.position = new Vector3(0f, 1000f, 0f);
        settings.nguiUIRoot.SetActive(false);
        Camera uiCamera = Child(settings.nguiUIRoot.transform, "UICamera", 0f, 0f).AddComponent<Camera>();
        uiCamera.orthographic = true;
        uiCamera.depth = 4f;
        uiCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
        uiCamera.gameObject.AddComponent<UICamera>();
        settings.mouseSensitivitySlider = NguiWidget<UISlider>(settings.nguiUIRoot, "mouseSensitivity", "Mouse sensitivity", 0f, 2f, 6f);
        settings.mouseSensitivitySlider.onChange.Add(new EventDelegate(settings, "SetMouseSensitivity"));
        settings.invertYToggle = NguiWidget<UIToggle>(settings.nguiUIRoot, "invertY", "Invert Y", -2.5f, -1.75f, 2f);
        settings.invertYToggle.onChange.Add(new EventDelegate(settings, "SetInvertY"));
        settings.showMouseAsJoystickToggle = NguiWidget<UIToggle>(settings.nguiUIRoot, "showMouseAsJoystick", "Mouse as joystick", 2.5f, -1.75f, 2f);
        settings.showMouseAsJoystickToggle.onChange.Add(new EventDelegate(settings, "SetShowMouseAsJoystick"));
    }

    static T NguiWidget<T>(GameObject uiRoot, string name, string label, float x, float y, float width) where T : Component
    {
        GameObject widget = Label(Child(uiRoot.transform, name, x, y), label);
        widget.transform.localPosition += Vector3.forward * 10f;
        widget.layer = LayerMask.NameToLayer("UI");
        widget.AddComponent<BoxCollider>().size = new Vector3(width, 0.6f, 0.1f);
        return widget.AddComponent<T>();
    }

    // VR settings: GUI depth (5..20) and IPD (0.05..0.08 m) sliders, save, restore and back.
    static void VRSettings(GameObject root)
    {
        var vr = Screen<VRSettingsScreen>(root, "VRSettingsScreen", true);
        Text(vr.transform, "vrTitle", "VR Settings", 0f, 3f);
        vr.guiDepth = Slider(vr, "guiDepth", 1.5f, 5f, 20f);
        vr.ipd = Slider(vr, "ipd", 0f, 0.05f, 0.08f);
        Button(vr, "save", "Save", -2.5f, -2f);
        Button(vr, "restore", "Restore", 0f, -2f);
        Button(vr, "vrBack", "Back", 2.5f, -2f).buttonName = ButtonName.BACK;
    }

    static SlideBar Slider(GUIScreen screen, string name, float y, float min, float max)
    {
        GameObject bar = Child(screen.transform, name, 0f, y);
        bar.AddComponent<BoxCollider>().size = new Vector3(6f, 0.2f, 0.1f);
        var slide = bar.AddComponent<SlideBar>();
        slide.numberOfSections = 0;
        slide.minValue = min;
        slide.maxValue = max;
        slide.screen = screen;
        slide.sliderGO = Label(Child(bar.transform, name + "Knob", 0f, 0f), "|");
        slide.sliderButton = slide.sliderGO.AddComponent<SliderButton>();
        slide.sliderButton.slider = slide;
        slide.sliderGO.GetComponent<BoxCollider>().size = new Vector3(0.4f, 0.6f, 0.1f);
        slide.sliderButton.buttonNameString = name + "Knob";
        return slide;
    }

    // The modal dialog, over every screen; its box blocks clicks to the screen below.
    static void DialogScreen(GameObject root)
    {
        var dialog = Screen<DialogOverlayScreen>(root, "DialogOverlayScreen", true);
        dialog.transform.position = new Vector3(0f, 0f, 9f);
        dialog.titleText = Text(dialog.transform, "dialogTitle", "Notice", 0f, 2f);
        dialog.dialogText = Text(dialog.transform, "dialogText", "", 0f, 1f);
        GameObject box = Child(dialog.transform, "dialogBox", 0f, 0f);
        box.transform.localPosition = new Vector3(0f, 0f, 0.5f);
        box.tag = LayerNames.GUI_BLOCKER_TAG;
        box.AddComponent<BoxCollider>().size = new Vector3(10f, 6f, 0.1f);
        dialog.bounds = box.collider;
        dialog.midSection = Child(dialog.transform, "midSection", 0f, 0f).transform;
        dialog.bottomSection = Child(dialog.transform, "bottomSection", 0f, -2f).transform;
        dialog.okButton = Button(dialog, "ok", "OK", 0f, -2f);
        dialog.ok2Button = Button(dialog, "ok2", "OK", -1.5f, -2f, "ok");
        dialog.cancel2Button = Button(dialog, "cancel", "Cancel", 1.5f, -2f);
        dialog.ok2Button.gameObject.SetActive(false);
        dialog.cancel2Button.gameObject.SetActive(false);
    }
}
