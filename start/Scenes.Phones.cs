// The phone demo scenes (one a demo, named after its script) and the `phone` commands that drive the
// BrassMonkey stand-in's simulated phones; the small behaviours' parts: the runner's engine sound, the
// player indicator.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using BrassMonkey;
using BrassMonkey.Devices;

public static partial class Scenes
{
    static readonly Type[] phoneDemos = { typeof(BMPaint), typeof(CardGame), typeof(DemoMenu), typeof(ToggleDiscoveryTest),
        typeof(dpadTest), typeof(Gyroscope), typeof(Orientation), typeof(ControlSchemeTest), typeof(SphereManager), typeof(easyMove) };

    static void PhoneDemoScenes()
    {
        foreach (Type demo in phoneDemos) EngineHost.RegisterScene(demo.Name, () => PhoneDemo(demo));
    }

    // A camera looking at the demo's object: a blank cube holding the demo script.
    static void PhoneDemo(Type demo)
    {
        Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 0f, -10f);
        if (demo == typeof(SphereManager)) { Spheres(); return; }
        GameObject go = Primitive(PrimitiveType.Cube, demo.Name, null, Vector3.zero);
        Component script = go.AddComponent(demo);
        if (script is BMPaint paint) // the canvas the mouse paints on, the stroke prefab
        {
            go.transform.localScale = new Vector3(40f, 30f, 1f);
            go.transform.position = new Vector3(0f, 0f, 50f);
            paint.prefab = EngineHost.BuildPrefab(() =>
            {
                var line = new GameObject("LineSegment") { tag = "LineSegment" };
                line.AddComponent<LineRenderer>();
                return line;
            }).transform;
            paint.touchInterval = 0.05f;
        }
        if (script is CardGame cards) cards.textures = Enumerable.Range(1, 4).Select(i => Tile("card" + i)).ToArray();
        if (script is ControlSchemeTest scheme) { scheme.tex1 = Tile("tex1"); scheme.tex2 = Tile("tex2"); }
    }

    // Two spheres on the "Terrain", "Player 1" and "Player 2", each with its chase camera on a screen half.
    static void Spheres()
    {
        Primitive(PrimitiveType.Cube, "Terrain", null, new Vector3(0f, -0.5f, 0f)).transform.localScale = new Vector3(200f, 1f, 200f);
        for (int i = 0; i < 2; i++)
        {
            GameObject sphere = Primitive(PrimitiveType.Sphere, "Player " + (i + 1), null, new Vector3(i * 4f - 2f, 0.5f, 0f));
            sphere.AddComponent<Rigidbody>();
            Camera chase = new GameObject("Chase Camera " + (i + 1)).AddComponent<Camera>();
            chase.rect = new Rect(i * 0.5f, 0f, 0.5f, 1f);
            chase.transform.position = sphere.transform.position + new Vector3(0f, 5f, -10f);
            chase.gameObject.AddComponent<SmoothFollow>().target = sphere.transform;
            sphere.AddComponent<SphereControl>().chaseCam = chase;
        }
        new GameObject("SphereManager").AddComponent<SphereManager>();
    }

    // The runner's engine sound: CarAudio two levels under the character, with its base and two pop sources.
    static TBChar EngineSound(RunnerParts parts, TBChar character)
    {
        GameObject engine = Child(Child(character.transform, "car", 0f, 0f).transform, "engine", 0f, 0f);
        parts.carAudio = engine.AddComponent<CarAudio>();
        AudioSource[] sources = Enumerable.Range(0, 3).Select(i => engine.AddComponent<AudioSource>()).ToArray();
        foreach (AudioSource source in sources) source.clip = AudioClip.Create("engine", 4410, 1, 44100, false, false);
        parts.carAudio.baseSound = sources[0];
        parts.carAudio.baseSound.loop = true;
        parts.carAudio.popPart1 = sources[1];
        parts.carAudio.popPart2 = sources[2];
        return character;
    }

    // In a phone demo, `screen` also shows where its objects are and the strokes painted.
    static string DescribePhoneDemo()
    {
        var sb = new StringBuilder();
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (mb is dpadTest || mb is Gyroscope || mb is Orientation || mb is easyMove || mb is SphereControl)
                sb.AppendLine("object: " + mb.name + " at " + mb.transform.position + " turned " + mb.transform.eulerAngles);
        foreach (GameObject line in GameObject.FindGameObjectsWithTag("LineSegment"))
            sb.AppendLine("stroke: " + line.GetComponent<LineRenderer>().positionCount + " points from " + line.transform.position);
        return sb.ToString();
    }

    // `phone connect NAME`, `phone disconnect NAME`, `phone send NAME message [state]` (\n for a new line),
    // `phone status NAME PAUSED|RESUMED|PRIMARY_SWAPPED`, `phone accel|gyro|orientation NAME x y z`,
    // `phone dpad NAME h v`, `phone touch NAME id phase x y [id phase x y ...]`.
    public static void Phone(string arg)
    {
        string[] w = arg.Split(' ');
        if (w.Length < 2) { Console.WriteLine("phone: which command and phone?"); return; }
        if (w[0] != "connect" && BMConnection.Phone(w[1]) == null) { Console.WriteLine("no phone named " + w[1]); return; }
        float[] v = w.Skip(2).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f).ToArray();
        switch (w[0])
        {
            case "connect": BMConnection.PhoneConnect(w[1]); break;
            case "disconnect": BMConnection.PhoneDisconnect(w[1]); break;
            case "send": BMConnection.PhoneMessage(w[1], w[2], w.Length > 3 ? w[3].Replace("\\n", "\n") : ""); break;
            case "status": BMConnection.PhoneStatus(w[1], (BMStatusEvent)Enum.Parse(typeof(BMStatusEvent), w[2], true)); break;
            case "touch":
                BMConnection.PhoneTouches(w[1], Enumerable.Range(0, (w.Length - 2) / 4).Select(i => new TouchState
                {
                    touchID = (int)v[i * 4],
                    phase = (BrassMonkey.Devices.TouchPhase)Enum.Parse(typeof(BrassMonkey.Devices.TouchPhase), w[i * 4 + 3], true),
                    NormalisedPosition = new Vector2(v[i * 4 + 2], v[i * 4 + 3])
                }).ToArray());
                break;
            default: BMConnection.PhoneSensor(w[1], w[0], v.Concat(new float[3]).ToArray()); break;
        }
    }
}
