// The scenes, built in code with the values their objects' code expects (the engine's scene files are
// not part of the source), and the blank placeholders for the art that Resources.Load asks for.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static partial class Scenes
{
    public static void Register()
    {
        foreach (string path in new[] { "Materials/Floater-Obstacle mat", "Materials/Floater-Goal mat", "Materials/Ring-Armed mat" })
            EngineHost.RegisterResource(path, () => new Material("") { name = path.Split('/').Last() });
        foreach (string prefab in new[] { "PlayerIndicator",
            "TurnaroundIndicator", "GetawayGalaxy", "vrSkybox", "LoadingIndicator" })
            EngineHost.RegisterResource("Prefabs/" + prefab, () => EngineHost.BuildPrefab(() => new GameObject(prefab)));
        RegisterTunnel();
        EngineHost.RegisterResource("Prefabs/ArchitectDummy", () => EngineHost.BuildPrefab(() => Recorded(ArchitectDummy(), "architect")));
        EngineHost.RegisterResource("Prefabs/RunnerDummy", () => EngineHost.BuildPrefab(() => Recorded(RunnerDummy(), "runner")));
        EngineHost.RegisterResource("Prefabs/Cockpit", () => EngineHost.BuildPrefab(Cockpit));
        MiscPrefabs(); // after the blank prefabs, which it replaces
        EngineHost.RegisterResource("Prefabs/FakeCursor", () => Prefab(PrimitiveType.Quad, "FakeCursor"));
        // The drops' art: a blank cube a drop of the catalogue, in its track's folder (by catalogue key).
        string[] dropFolders = { "Octo", "Lava", "Western", "Spine", "Candy" };
        var catalogue = new Dictionary<int, Dictionary<DROP_TYPE, List<Drop>>>();
        new AllTracksDropsDataSetup(catalogue);
        foreach (KeyValuePair<int, Dictionary<DROP_TYPE, List<Drop>>> track in catalogue)
            foreach (string drop in track.Value.Values.SelectMany(list => list).Select(d => d.name))
                EngineHost.RegisterResource("Drops/" + dropFolders[track.Key] + "/Prefabs/" + drop, () => EngineHost.BuildPrefab(() =>
                {
                    GameObject made = Primitive(PrimitiveType.Cube, drop, null, Vector3.zero); // solid: the runner runs into it
                    made.transform.localScale = Vector3.one * 20f; // from the track's line down to its ground, as the runner's pickups
                    made.layer = LayerMask.NameToLayer(LayerNames.ARCHI_DROP_LAYER);
                    return made;
                }));
        EngineHost.RegisterScene(LevelNames.loadingLevel, Loading);
        EngineHost.RegisterScene(LevelNames.mainMenu, MainMenu);
        EngineHost.RegisterScene(LevelNames.gameLevel, GameLevel);
        EngineHost.RegisterScene("Track Debug", TrackDebug);
        SnakeLevelChain();
        PhoneDemoScenes();
    }

    static void MainMenu()
    {
        AudioController();
        DataService();
        new GameObject("StaticShit", typeof(StaticShit));
        new GameObject("GameController").AddComponent<GameController>(); // prefabExists off: the menu's VR toggle
        MenuGui();
        VRRig();
    }

    // The VR rig: VRController with the headset camera (off until VR mode) and its two eye cameras, one a
    // screen half each.
    static VRController VRRig(System.Action<VRController> setUp = null)
    {
        var go = new GameObject("VRController");
        go.SetActive(setUp == null); // one set up wakes set up
        var vr = go.AddComponent<VRController>();
        vr.ovrCamera = new GameObject("OVRCameraController").transform;
        vr.ovrCamera.gameObject.AddComponent<OVRCameraController>();
        foreach (string eye in new[] { "CameraLeft", "CameraRight" })
        {
            Camera cam = new GameObject(eye).AddComponent<Camera>();
            cam.transform.parent = vr.ovrCamera;
            bool left = eye == "CameraLeft";
            cam.transform.localPosition = new Vector3(left ? -0.032f : 0.032f, 0f, 0f);
            cam.rect = new Rect(left ? 0f : 0.5f, 0f, 0.5f, 1f);
            cam.depth = 3f;
        }
        vr.ovrCamera.gameObject.SetActive(false);
        if (setUp != null) { setUp(vr); go.SetActive(true); }
        return vr;
    }

    // The sound registry: one AudioSource a sound, each on its own child, with a blank clip; built once, as
    // it survives loads.
    static void AudioController()
    {
        if (GameObject.Find("AudioController")) return;
        var go = new GameObject("AudioController");
        AudioContainer audio = go.AddComponent<AudioContainer>();
        foreach (FieldInfo field in typeof(AudioContainer).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
        {
            var child = new GameObject(field.Name);
            child.transform.parent = go.transform;
            AudioSource source = child.AddComponent<AudioSource>();
            source.clip = AudioClip.Create(field.Name, 44100, 1, 44100, false, false);
            source.loop = field.Name.EndsWith("Theme") || field.Name.EndsWith("Loop");
            field.SetValue(audio, source);
        }
    }

    // A primitive (mesh, renderer, collider) under a parent at a local position.
    static GameObject Primitive(PrimitiveType type, string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = GameObject.CreatePrimitive(type);
        go.name = name;
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        return go;
    }

    // A named primitive kept out of the scene, as a prefab.
    static GameObject Prefab(PrimitiveType type, string name)
    {
        return EngineHost.BuildPrefab(() => Primitive(type, name, null, Vector3.zero));
    }

    public static string Describe()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scene: " + Application.loadedLevelName + (Time.timeScale == 0f ? " (paused)" : ""));
        if (GUIController.me)
        {
            GUIScreen current = GUIController.me.currentScreen;
            sb.AppendLine("current screen: " + (current ? current.name : "none"));
            foreach (GUIScreen screen in GUIController.me.GetComponentsInChildren<GUIScreen>())
            {
                sb.AppendLine("screen: " + screen.name);
                foreach (TextMesh text in screen.GetComponentsInChildren<TextMesh>())
                    if (text.renderer.enabled && text.text != "" && !text.GetComponent<Button>()) sb.AppendLine("  text: " + text.text.Replace("\n", " "));
                foreach (Button b in screen.GetComponentsInChildren<Button>())
                    sb.AppendLine("  button: " + b.name + (b.buttonNameString != b.name ? " (" + (b.buttonNameString ?? "") + ")" : "")
                        + (b.buttonName == ButtonName.BACK || b.buttonName == ButtonName.EXIT ? " " + b.buttonName : "") + (b.GetComponent<TextMesh>() && b.GetComponent<TextMesh>().text != "" ? " \"" + b.GetComponent<TextMesh>().text + "\"" : "")
                        + (b is ToggleButton t ? (t.state ? " [on]" : " [off]") : "") + (b is TextField f && f.Editing ? " [editing]" : ""));
            }
        }
        else
            foreach (TextMesh text in Object.FindObjectsOfType<TextMesh>())
                if (text.renderer.enabled && text.text != "") sb.AppendLine("text: " + text.text.Replace("\n", " "));
        foreach (UIToggle toggle in Object.FindObjectsOfType<UIToggle>()) sb.AppendLine("ngui: " + toggle.name + (toggle.value ? " [on]" : " [off]"));
        foreach (UISlider slider in Object.FindObjectsOfType<UISlider>()) sb.AppendLine("ngui: " + slider.name + " " + slider.value.ToString("0.00"));
        foreach (GUIBar bar in Object.FindObjectsOfType<GUIBar>())
            if (!(bar is SlideBar) && bar.fillSections.Count > 0)
                sb.AppendLine("bar: " + bar.name + ", " + bar.fillSections.Cast<GameObject>().Count(g => g.renderer.enabled) + " of " + bar.fillSections.Count
                    + " sections shown, the first " + ((GameObject)bar.fillSections[0]).transform.localScale.x.ToString("0.00") + " wide");
        sb.Append(DescribePhoneDemo());
        DescribeRows(sb);
        DescribeKnots(sb);
        foreach (string drawn in EngineHost.GuiShown) sb.AppendLine("gui: " + drawn);
        foreach (string line in new[] { TrackLine(), RunnerLine() }) // each built once
            if (line != null) sb.AppendLine(line);
        return sb.ToString();
    }
}
