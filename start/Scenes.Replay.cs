// The game level's recording and replay parts: the record/playback clock, the scene registry, the object
// maker with its prefabs (the player dummies, a blank camera model), the recorded view (the follower of the
// camera the player looks through; a replay plays it back on the camera model), the replay loader, the replay
// player screen with its object list and ingress buttons, the replay camera with its viewer, and the HUD's
// round-end replay buttons. The players' dummies carry their SceneObject (Register).
using UnityEngine;

public static partial class Scenes
{
    // The clock and the registry wake before any recorded object starts and before the object maker is used.
    static void ReplayParts(GameObject gui, ParentConstraint view)
    {
        new GameObject("TimeRecordController").AddComponent<TimeRecordController>();
        new GameObject("SceneController").AddComponent<SceneController>();
        var creator = new GameObject("SceneCreator").AddComponent<SceneCreator>();
        creator.runnerModel = EngineHost.BuildPrefab(() => // the runner's model alone: the recording moves it
        {
            GameObject model = Primitive(PrimitiveType.Capsule, "runnerModel", null, Vector3.zero);
            Object.DestroyImmediate(model.collider);
            return model;
        });
        creator.architectPrefab = EngineHost.BuildPrefab(() => // its Builder paves where the recording takes it; the ball flies not
        {
            GameObject dummy = ArchitectDummy();
            dummy.GetComponent<ArchitectParts>().architect.enabled = false;
            return dummy;
        });
        creator.camPrefab = Prefab(PrimitiveType.Cube, "cameraModel");
        if (GameController.replayID == null) // in a replay the follower keeps following, so the recording goes to a camera model
            Recorded(view.gameObject, "camera");
        new GameObject("ReplayLoader").AddComponent<ReplayLoader>();

        Camera cam = new GameObject("Replay Camera").AddComponent<Camera>();
        cam.depth = -1f;
        cam.gameObject.AddComponent<SceneObjectViewer>();

        PlayRecordingScreen(gui);
        HUDScreen hud = gui.GetComponentsInChildren<HUDScreen>(true)[0];
        hud.snakeVars.postGameGUI = hud.snakeVars.postGameGUI ?? Hidden(hud, "postGameGUI");
        foreach (string name in new[] { "again", "viewReplay" })
            Button(hud, name, name == "again" ? "Again" : "View replay", name == "again" ? -1.5f : 1.5f, -2f).transform.parent = hud.snakeVars.postGameGUI.transform;
    }

    static GameObject Recorded(GameObject go, string type)
    {
        go.AddComponent<SceneObject>().saveType = type;
        return go;
    }

    // The replay player: play/pause, the time slider and its time text, the speed buttons, rewind, save, the
    // recorded objects' list and one button set for each way in.
    static void PlayRecordingScreen(GameObject root)
    {
        var screen = Screen<PlayRecordingScreen>(root, "PlayRecordingScreen", true);
        screen.playTexture = Tile("play");
        screen.pauseTexture = Tile("pause");
        screen.playButton = Button(screen, "play", "Play", 0f, 0f);
        screen.playButton.buttonBillboard = Primitive(PrimitiveType.Quad, "playBillboard", screen.playButton.transform, new Vector3(0f, 0f, 0.1f));
        screen.TimeSlider = Slider(screen, "timeSlider", 0f, 0f, 60f);
        screen.timeDisplayText = Text(screen.transform, "timeDisplay", "", 0f, 0f);
        screen.timeDisplayText.gameObject.AddComponent<BoxCollider>().size = new Vector3(2.5f, 0.6f, 0.1f);
        screen.speedWrapper = Child(screen.transform, "speedWrapper", 0f, 0f);
        screen.speedWrapper.AddComponent<BoxCollider>().size = new Vector3(4f, 0.6f, 0.1f);
        screen.playSpeedDisplay = Text(screen.speedWrapper.transform, "playSpeed", "", 0f, 0f);
        Under(Button(screen, "playBackSpeedMinus", "-", -1.5f, 0f), screen.speedWrapper).GetComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.1f);
        Under(Button(screen, "playBackSpeedPlus", "+", 1.5f, 0f), screen.speedWrapper).GetComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.1f);
        Button(screen, "beginningOfTime", "|<", -6f, 3.5f);
        Button(screen, "saveRecordings", "Save", -3.5f, 3.5f);

        screen.list = Child(screen.transform, "sceneObjects", 5f, 3f).AddComponent<ListView>();
        screen.list.cellPrefab = EngineHost.BuildPrefab(() => Label(new GameObject("sceneObject"), "")).AddComponent<Button>();

        screen.ingressGUIMainMenu = Ingress(screen, "ingressMainMenu", "mainMenu");
        screen.ingressGUIEndRound = Ingress(screen, "ingressEndRound", "playAgain", "nextLevel", "mainMenu");
        screen.ingressGUIWeb = Ingress(screen, "ingressWeb", "playAgain", "mainMenu");
    }

    // The buttons of one way into the replay, in a row, hidden until the replay came that way.
    static GameObject Ingress(GUIScreen screen, string name, params string[] buttons)
    {
        GameObject part = Hidden(screen, name);
        for (int i = 0; i < buttons.Length; i++)
        {
            string label = buttons[i] == "playAgain" ? "Play again" : buttons[i] == "nextLevel" ? "Next level" : "Main menu";
            Under(Button(screen, buttons[i], label, 0f, 0f), part).transform.localPosition = new Vector3((i - (buttons.Length - 1) / 2f) * 3f, 2f, 0f);
        }
        return part;
    }

    static Button Under(Button button, GameObject part)
    {
        button.transform.parent = part.transform;
        return button;
    }
}
