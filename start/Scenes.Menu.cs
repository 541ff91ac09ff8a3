// The "Main Menu" scene's GUI: the GUI root with its two HUD cameras and every menu screen as an inactive
// child, each Button its own object (collider, label, the name its screen's DoButtonUp reads).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Collider size that every Button gets. Field widens its own to 4 units so a typed line has
    /// room.
    /// </summary>
    static readonly Vector3 buttonSize = new Vector3(2f, 0.6f, 0.1f);

    // The multiplayer state is kept across loads: made by the first scene that needs it.
    static void KeptMultiplayerController()
    {
        // The engine's bool test on the static instance means "no live controller". The
        // NetworkView is added first, so it is already on the active object when
        // MultiplayerController's Awake runs.
        if (!MultiplayerController.me)
        {
            var mp = new GameObject("MultiplayerController");
            mp.AddComponent<NetworkView>();
            mp.AddComponent<MultiplayerController>();
        }
    }

    // The GUI root: GUIController with its nine-tile set, the HUD cameras and the word-wrap test text.
    static GameObject GuiRoot()
    {
        var root = new GameObject("GUI");
        var gui = root.AddComponent<GUIController>();
        // Each set gets a quad prefab for its pivot plane and nine blank 8×8 textures. For
        // example, the "frame" set's tiles are named "frame 0" through "frame 8".
        gui.allNineTileSets = new[] { NineTileSet("frame"), NineTileSet("tooltip") };
        // The perspective camera has depth 1 and the orthographic one depth 2, so the ortho HUD
        // draws over the perspective HUD. Each camera culls to its own single layer.
        HudCamera(root, "PerspCam", false, LayerNames.PERSP_HUD_LAYER);
        HudCamera(root, "OrthoCam", true, LayerNames.ORTHO_HUD_LAYER);
        // Empty text at the root's origin, with its renderer switched off so it never shows.
        gui.wrapTestText = Text(root.transform, "wrapTest", "", 0f, 0f);
        gui.wrapTestText.renderer.enabled = false;
        return root;
    }

    /// <summary>
    /// Builds every menu screen under one root, each left inactive by Screen. ListButtons runs last
    /// so that the buttons added by Lobby, CharacterScreens and the other helpers are all
    /// collected.
    /// </summary>
    static void MenuGui()
    {
        KeptMultiplayerController();
        GameObject root = GuiRoot();

        var main = Screen<MM_MainScreen>(root, "MM_MainScreen", false);
        main.startScreen = true;
        Button(main, "startGame", "Start Game", 0f, 2f);
        Button(main, "go", "Tunnel", 0f, 1f);
        Button(main, "replay", "Replays", 0f, 0f);
        Button(main, "giveFeedback", "Feedback", 0f, -1f);
        // Join, prev and next share the row at y -2.5 and are switched off together below. The
        // Join button also gets a NineTile frame.
        main.joinServerButton = Button(main, "joinServer", "Join", 0f, -2.5f).gameObject;
        main.joinServerButton.AddComponent<NineTile>();
        // The name strings "prev" and "next" are also used by the settings screen's port arrows.
        // Both screens' arrows therefore answer to the same names.
        main.prevServerButton = Button(main, "prevServer", "<", -3f, -2.5f, "prev").gameObject;
        main.nextServerButton = Button(main, "nextServer", ">", 3f, -2.5f, "next").gameObject;
        foreach (GameObject server in new[] { main.joinServerButton, main.prevServerButton, main.nextServerButton }) server.SetActive(false);

        var title = Screen<MM_TitleOverlayScreen>(root, "MM_TitleOverlayScreen", false);
        title.titleBox = Text(title.transform, "title", "Main Menu", 0f, 4.2f).gameObject.AddComponent<BoxCollider>();
        // MainMenuGUI sits on its own root object, outside the GUI tree. It only holds references
        // to buttons that live on the title screen.
        var menuGui = new GameObject("MainMenuGUI").AddComponent<MainMenuGUI>();
        // Corner anchors the button to the top-right. Settings sits 0.2 from the edge and Login
        // 2.4 from it, so Login lands to Settings' left.
        menuGui.settingsButton = Corner(Button(title, "settings", "Settings", 0f, 0f), POSITION_X.RIGHT, -0.2f);
        menuGui.settingsButton.AddComponent<RotateOnRender>(); // the gear, spun while the data service syncs
        menuGui.loginButton = Corner(Button(title, "login", "Login", 0f, 0f), POSITION_X.RIGHT, -2.4f);
        menuGui.backButton = Corner(Button(title, "back", "Back", 0f, 0f), POSITION_X.LEFT, 0.2f);

        var login = Screen<MM_LoginScreen>(root, "MM_LoginScreen", false);
        Text(login.transform, "loginTitle", "Login", 0f, 2.5f);
        login.email = Field(login, "email", "email", 0f, 1.5f);
        // The password field has an empty placeholder, and its input is masked with "*".
        login.pass = Field(login, "password", "", 0f, 0.5f);
        login.pass.passwordChar = "*";
        // The two fields are linked both ways, so each one knows its neighbour.
        login.email.next = login.pass;
        login.pass.previous = login.email;
        // The toggle type is passed in so that Button adds a TextureSwapToggle instead of a plain
        // Button. The `as ToggleButton` conversion relies on that type deriving from ToggleButton.
        login.remember = Button(login, "remember", "Remember me", 0f, -0.5f, null, typeof(TextureSwapToggle)) as ToggleButton;
        var toggle = (TextureSwapToggle)login.remember;
        toggle.onState = Tile("checkOn");
        toggle.offState = Tile("checkOff");
        Button(login, "loginOk", "OK", 0f, -1.5f, "ok");

        var settings = Screen<MM_SettingsScreen>(root, "MM_SettingsScreen", false);
        settings.portText = Text(settings.transform, "portText", "", 0f, 2.5f);
        Button(settings, "prevPort", "<", -2.5f, 2.5f, "prev");
        Button(settings, "nextPort", ">", 2.5f, 2.5f, "next");
        settings.userName = Field(settings, "userName", "username", 0f, 1.5f);
        // The label starts empty. The screen keeps only the TextMesh so it can write the current
        // resolution into it.
        settings.resolution = Button(settings, "resolution", "", 0f, 0.5f).buttonText;
        settings.fullscreen = Button(settings, "fullscreen", "", 0f, -0.5f).buttonText;
        settings.vrModeGUI = Button(settings, "VRMode", "VR Mode: On", -2.5f, -1.5f).gameObject;
        Button(settings, "VRSettings", "VR Settings", 0f, -1.5f);
        Button(settings, "clearlocal", "Clear Local Data", 2.5f, -1.5f);
        Button(settings, "settingsOk", "OK", 0f, -2.5f, "ok");

        var create = Screen<MM_CreatePlayScreen>(root, "MM_CreatePlayScreen", false);
        Button(create, "createTrack", "Create Track", 0f, 0f);
        var mode = Screen<MM_SelectGameModeScreen>(root, "MM_SelectGameModeScreen", false);
        Button(mode, "freefly", "Free Fly", 0f, 1f);
        Button(mode, "tunnel", "Tunnel", 0f, 0f);
        Button(mode, "snake", "Snake", 0f, -1f);

        Lobby(root);
        var replays = Screen<SelectRecordingScreen>(root, "SelectRecordingScreen", false);
        replays.list = Child(replays.transform, "recordings", 0f, 2f).AddComponent<ListView>();
        // The cell prefab is a bare label. Its BoxCollider comes with the Button component,
        // because neither Label nor Child adds one.
        replays.list.cellPrefab = EngineHost.BuildPrefab(() => Label(new GameObject("recording"), "")).AddComponent<Button>();
        Button(replays, "replay", "Replay", 6f, 2f); // beside the list, which grows downwards
        // Besides its "replaysBack" name string, this button carries the BACK button name.
        Button(replays, "replaysBack", "Back", 0f, -3f).buttonName = ButtonName.BACK;

        CharacterScreens(root);
        VRSettings(root);
        DialogScreen(root);

        // GlobalScreen is the only screen in this method built orthographic.
        var global = Screen<GlobalScreen>(root, "GlobalScreen", true);
        Button exit = Button(global, "exit", "Exit", -7.5f, -4.3f);
        exit.buttonName = ButtonName.EXIT;
        global.exitButton = exit.gameObject;

        // This must stay the final step. Any screen or button created after it would be left out
        // of the screens' buttons arrays.
        ListButtons(root);
    }

    // Each screen's buttons (text fields apart), as the inspector lists them.
    static void ListButtons(GameObject root)
    {
        // Inactive children are included because every screen is still inactive at this point.
        // TextFields are dropped even though the code treats them as Buttons, which is why they
        // are excluded here.
        foreach (GUIScreen screen in root.GetComponentsInChildren<GUIScreen>(true))
            screen.buttons = screen.GetComponentsInChildren<Button>(true).Where(b => !(b is TextField)).ToArray();
    }

    static void Lobby(GameObject root)
    {
        var lobby = Screen<MM_Lobby>(root, "MM_Lobby", false);
        lobby.playerIcon = Child(lobby.transform, "playerIcon", -3f, 2f).transform;
        lobby.playerIcon.gameObject.AddComponent<MeshRenderer>();
        lobby.playerName = Text(lobby.transform, "playerName", "", -1f, 2f).transform;
        // This keeps the MeshRenderer that Label put on the button, so the lobby can swap the
        // button's texture directly.
        lobby.archiButtonRend = Button(lobby, "architect", "Architect", -1.5f, -1f).renderer;
        lobby.runnerButtonRend = Button(lobby, "runner", "Runner", 1.5f, -1f).renderer;
        lobby.goButton = Button(lobby, "lobbyGo", "Go", 0f, -2f, "go");
        lobby.goRend = lobby.goButton.renderer;
        Button(lobby, "exitLobby", "Leave", 0f, -3f);
        lobby.waitingForHostText = Text(lobby.transform, "waitingForHost", "Waiting for host", 0f, 0f).transform;
        lobby.offlineModeText = Text(lobby.transform, "offlineMode", "Offline mode", 0f, 3f).gameObject;
        // The offline-mode text is built hidden.
        lobby.offlineModeText.SetActive(false);
        lobby.portText = Text(lobby.transform, "lobbyPort", "", 0f, 3.5f);
        // The lobby's icons and the selected/unselected textures are blank, named 8×8 textures.
        lobby.archiIcon = Tile("archiIcon");
        lobby.runnerIcon = Tile("runnerIcon");
        lobby.archiButtonSelected = Tile("archiSelected");
        lobby.archiButtonUnselected = Tile("archiUnselected");
        lobby.runnerButtonSelected = Tile("runnerSelected");
        lobby.runnerButtonUnselected = Tile("runnerUnselected");
        lobby.goingTex = Tile("going");
    }

    // The character screens: a grid of models, and the chosen model with its colour slots, the swatches that
    // tint the chosen slot and a slider that turns it. Nothing in the menus opens them (they open each other):
    // the start program's `show` does, as marking one the start screen would.
    static void CharacterScreens(GameObject root)
    {
        var models = Screen<CharacterModelSelectScreen>(root, "CharacterModelSelectScreen", false);
        // The grid starts with zero items.
        models.modelListView = Grid(models, "models", "model", 0);
        // Each name becomes its own capsule prefab.
        models.characterModels = new[] { "Pilot", "Robot" }.Select(n => Prefab(PrimitiveType.Capsule, n)).ToArray();
        Button(models, "colorScreen", "Colours", 0f, -2.5f);

        var colours = Screen<CharacterCustomizationScreen>(root, "CharacterCustomizationScreen", false);
        colours.colourSwatches = new[] { Color.red, Color.green, Color.cyan, Color.yellow };
        colours.colourListItems = new[] { "red", "green", "cyan", "yellow" };
        colours.selectedColourListItems = new[] { "body", "trim", "visor" };
        colours.colourSwatchGrid = Grid(colours, "swatches", "swatch", 0);
        // Three items, one for each of the three slot names above. The swatch grid, by contrast,
        // starts at zero.
        colours.selectedColourGrid = Grid(colours, "slots", "slot", 3);
        // This replaces the (-1.5, 2) position that Grid gives every grid, moving the slots to the
        // left of the model backdrop.
        colours.selectedColourGrid.transform.localPosition = new Vector3(-3f, 0.5f, 0f);
        GameObject backDrop = Child(colours.transform, "modelBackDrop", 3f, 0.5f);
        colours.selectedModelBackDrop = backDrop.AddComponent<BoxCollider>();
        colours.selectedModelRotSlider = Slider(colours, "modelTurn", -1.5f, 0f, 360f);
        Button(colours, "modelSelect", "Models", 0f, -2.5f);
    }

    // A grid under the screen with a cell prefab: a button with its label and a quad billboard.
    static GridView Grid(GUIScreen screen, string name, string cellName, int items)
    {
        // Every grid starts at (-1.5, 2) under its screen.
        var grid = Child(screen.transform, name, -1.5f, 2f).AddComponent<GridView>();
        grid.numItemsTotal = items;
        grid.cellPrefab = EngineHost.BuildPrefab(() =>
        {
            GameObject cell = Label(new GameObject(cellName), "");
            // The quad is the cell's only child, because Label adds components rather than
            // children. That is why GetChild(0) below finds it. It sits 0.1 behind the text.
            Primitive(PrimitiveType.Quad, "billboard", cell.transform, new Vector3(0f, 0f, 0.1f));
            return cell;
        }).AddComponent<Button>();
        grid.cellPrefab.buttonBillboard = grid.cellPrefab.transform.GetChild(0).gameObject;
        // The cell's collider is 0.9 square, smaller than the 2 × 0.6 that buttons get.
        grid.cellPrefab.GetComponent<BoxCollider>().size = new Vector3(0.9f, 0.9f, 0.1f);
        return grid;
    }

    static void HudCamera(GameObject root, string name, bool orthographic, string layer)
    {
        Camera cam = Child(root.transform, name, 0f, 0f).AddComponent<Camera>();
        cam.orthographic = orthographic;
        cam.depth = orthographic ? 2f : 1f;
        // NameToLayer gives a layer index, and the shift turns it into a one-bit mask. For
        // example, a layer at index 8 gives a mask of 256.
        cam.cullingMask = 1 << LayerMask.NameToLayer(layer);
    }

    // A screen object, inactive before its components come, at depth 10 in front of the cameras.
    static T Screen<T>(GameObject root, string name, bool orthographic) where T : GUIScreen
    {
        GameObject go = Child(root.transform, name, 0f, 0f);
        // Screens sit 10 units along local z, in front of the cameras placed at the root's origin.
        go.transform.localPosition = new Vector3(0f, 0f, 10f);
        // The object is deactivated before its component is added, so the screen's Awake waits
        // until the screen is first shown.
        go.SetActive(false);
        T screen = go.AddComponent<T>();
        screen.orthographic = orthographic;
        // Set to an empty array so the field is never null before ListButtons fills it.
        screen.buttons = new Button[0];
        return screen;
    }

    static Button Button(GUIScreen screen, string name, string label, float x, float y, string nameString = null, System.Type type = null)
    {
        GameObject go = Label(Child(screen.transform, name, x, y), label);
        // A type passed in must derive from Button, or the cast fails.
        var button = (Button)go.AddComponent(type ?? typeof(Button));
        go.GetComponent<BoxCollider>().size = buttonSize;
        // Without a name string, the button answers to its object's name. For example, "startGame"
        // reads as "startGame", while "loginOk" reads as "ok".
        button.buttonNameString = nameString ?? name;
        button.buttonText = go.GetComponent<TextMesh>();
        return button;
    }

    static GameObject Corner(Button button, POSITION_X x, float offsetX)
    {
        // The button is pinned 0.2 below the top edge. Only the side and the horizontal offset
        // vary between callers.
        button.doPosition = true;
        button.positionX = x;
        button.positionY = POSITION_Y.TOP;
        button.offsetX = offsetX;
        button.offsetY = -0.2f;
        return button.gameObject;
    }

    static TextField Field(GUIScreen screen, string name, string placeholder, float x, float y)
    {
        // The field's text starts empty, and the placeholder is stored separately as defaultText.
        GameObject go = Label(Child(screen.transform, name, x, y), "");
        var field = go.AddComponent<TextField>();
        go.GetComponent<BoxCollider>().size = new Vector3(4f, 0.6f, 0.1f);
        field.buttonNameString = name;
        field.defaultText = placeholder;
        // A hidden "|" cursor is placed 2 units right, at the end of the 4-wide collider.
        Text(go.transform, name + "Cursor", "|", 2f, 0f).gameObject.SetActive(false);
        return field;
    }

    static TextMesh Text(Transform parent, string name, string text, float x, float y)
    {
        return Label(Child(parent, name, x, y), text).GetComponent<TextMesh>();
    }

    static GameObject Label(GameObject go, string text)
    {
        go.AddComponent<MeshRenderer>();
        TextMesh mesh = go.AddComponent<TextMesh>();
        mesh.text = text;
        // Every label uses the same character size, and MiddleCenter anchoring centres the text on
        // its position.
        mesh.characterSize = 0.1f;
        mesh.anchor = TextAnchor.MiddleCenter;
        return go;
    }

    static GameObject Child(Transform parent, string name, float x, float y)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        // Children are placed at z 0 in the parent's local space. Screen then moves its own object
        // forward afterwards.
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    /// <summary>
    /// Each texture is blank apart from its name, which the game code identifies it by.
    /// </summary>
    static Texture2D Tile(string name) { return new Texture2D(8, 8) { name = name }; }

    static NineTileSet NineTileSet(string name)
    {
        return new NineTileSet
        {
            name = name,
            ULPivotPlane = EngineHost.BuildPrefab(() => GameObject.CreatePrimitive(PrimitiveType.Quad)),
            tiles = Enumerable.Range(0, 9).Select(i => Tile(name + " " + i)).ToArray()
        };
    }
}
