// The track data of "TedBrush" (the game reads it only from this scene object, TrackData.Awake): one kernel, a
// tube built in code (an apex vertex at the highest z, then rings at falling z, the UV seam at the top), one
// LOD set, no transitions, and one track type a drop folder (the drops are keyed by the types' sorted order), each
// with a root motif and a spout motif over the tube, the first type's root with one prop. Blank placeholder
// materials. And "Track Debug", the kernel's debug views: DrawMesh labels the tube's vertices (arrow keys walk its
// cursor), the camera's CircleDrawer draws a half ring with GL (the stand-in draws nothing).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static partial class Scenes
{
    public const string KernelPath = "Assets/Resources/Track/Kernel.fbx|Tube";
    const int KernelSides = 8, KernelRings = 3;
    const float KernelRadius = 10f, KernelGap = 4f;

    static TrackData TrackDataObject()
    {
        var go = new GameObject("TrackData");
        go.SetActive(false); // the scene's values come before Awake
        var data = go.AddComponent<TrackData>();
        data.version = "1";
        Mesh tube = KernelMesh();
        data.kernelSetup = new[] { new TBKernel { name = "Tube", geom = tube, geomPath = KernelPath, trackMaterial = new Material("") { name = "Track" } } };
        Child(go.transform, "Transitions", 0f, 0f);
        LODSet lods = Child(Child(go.transform, "LODSets", 0f, 0f).transform, "LODSet", 0f, 0f).AddComponent<LODSet>();
        lods.LODLevels = new[] { 0f, 200f };
        string[] types = { "0 Octo", "1 Lava", "2 Western", "3 Spine", "4 Candy" };
        foreach (string name in types)
        {
            var type = Child(go.transform, name, 0f, 0f).AddComponent<TrackType>();
            type.root = Child(type.transform, name, 0f, 0f).AddComponent<Motif>(); // beside its caps and spouts, as TrackType.Create lays them
            type.root.lodSet = lods;
            type.root.graphics = Enumerable.Range(0, lods.LODLevels.Length).Select(level => Section(tube, level)).ToList();
            type.root.physics = new[] { Section(tube, 0) };
            Motif spout = Child(type.transform, "Spout", 0f, 0f).AddComponent<Motif>(); // the piece between the last laid section and the paving end
            spout.graphics = type.root.graphics.Select(section => Section(tube, section.LODLevel)).ToList();
            type.spouts = type.root.spout = new[] { spout };
        }
        Prop(go.transform.Find(types[0]).GetComponent<TrackType>().root, lods);
        go.SetActive(true);
        return data;
    }

    // The first type's one prop, as the editor saves one: a blank cube keyed to the first two vertices of the
    // first loop and the first of the second loop of every pass (their long index), its frame that triangle's
    // (identity: the cube sits on the first vertex), its textures alternated.
    static void Prop(Motif motif, LODSet lods)
    {
        GameObject cube = Prefab(PrimitiveType.Cube, "Prop");
        PropController textures = cube.AddComponent<PropController>();
        textures.useAlternateTextures = true;
        textures.propTextures = new Texture[] { new Texture2D(1, 1) { name = "propA" }, new Texture2D(1, 1) { name = "propB" } };
        var prop = (PropData)RuntimeHelpers.GetUninitializedObject(typeof(PropData)); // as the scene holds it: its saved fields
        prop.prefab = cube;
        prop.name = cube.name;
        prop.enabled = prop.useLongIndex = true;
        prop.LODLevel = lods.LODLevels.Length - 1; // the highest level of detail's builder places props
        prop.triTransform = prop.propTransform = Matrix4x4.identity;
        prop.rotation = Quaternion.identity;
        prop.scaleFactor = Vector3.one;
        prop.vertRefs = new[] { VertRef(0, 0), VertRef(0, 1), VertRef(1, 0) };
        motif.props.Add(prop);
        motif.low = motif.high = 4; // four passes of its section a motif, so one prop in four loops
    }

    static PropVertRef VertRef(int loop, int vertex)
    {
        var vertRef = (PropVertRef)RuntimeHelpers.GetUninitializedObject(typeof(PropVertRef));
        vertRef.loopIndex = loop;
        vertRef.vertIndex = vertex;
        return vertRef;
    }

    // The architect ball's ring paths (key K, or the floater populator's timer): the floater it stands on, and the
    // ring pickup, a trigger the ball flies through.
    static void RingPath(GameObject ball)
    {
        ball.GetComponent<ArchitectBall>().floater = Child(ball.transform, "floater", 0f, -1f).transform;
        RingPathCreator creator = ball.AddComponent<RingPathCreator>();
        creator.pickup = Prefab(PrimitiveType.Sphere, "Ring");
        creator.pickup.transform.localScale = Vector3.one * 20f;
        creator.pickup.collider.isTrigger = true;
        creator.pickup.AddComponent<Ring>();
    }

    // The architect's track switch: held, then let go over its menu's fan, one part a track type (left to right).
    static void SwitchTrack(HUDScreen hud)
    {
        var button = (SwitchTrackButton)Button(hud, "switchTrack", "Track", 0f, 0f, null, typeof(SwitchTrackButton));
        button.transform.parent = hud.trackSelectionGUI;
        button.transform.localPosition = Vector3.up * 2f; // above the screen's bottom edge, where the box sits
        button.menu = Child(hud.trackSelectionGUI, "switchMenu", 0f, 4f);
        button.menu.AddComponent<Animation>();
        GameObject fan = Primitive(PrimitiveType.Quad, "fan", button.menu.transform, Vector3.zero);
        fan.transform.localScale = new Vector3(4f, 2f, 1f);
        fan.layer = hud.gameObject.layer;
        button.iconPlane = Primitive(PrimitiveType.Quad, "trackIcon", button.transform, Vector3.back * 0.1f).renderer;
    }

    // The `screen` line of the main paver's track: its type, the spline's span and the pieces drawn, its paving end
    // and the spout's bones, and the props placed under "Prop Holder".
    static string TrackLine()
    {
        Paver paver = GameController.MainPaver;
        if (!paver || paver.coreSpline == null || !Paver.pieceholder)
            return null;
        SLoop spline = paver.coreSpline;
        MeshBuilder spout = paver.builders.FirstOrDefault(b => b.spoutLoops.Count > 0);
        return "track: type " + paver.trackType + ", " + (int)spline.begin.lengthSoFar + " to " + (int)spline.length
            + ", " + Paver.pieceholder.GetComponentsInChildren<SRenderer>().Length + " pieces, end at " + spline.end.position.ToString("F0")
            + (spout != null ? ", spout bones at " + string.Join(" ", spout.spoutLoops.Select((l, i) => spout.spoutRenderer.GetBone(i).position.ToString("F0"))) : "")
            + ", " + (PropData.propholder ? PropData.propholder.GetComponentsInChildren<PropController>().Length : 0) + " props";
    }

    static void TrackDebug()
    {
        Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 0f, 30f);
        cam.transform.rotation = Quaternion.LookRotation(Vector3.back);
        cam.gameObject.AddComponent<CircleDrawer>().sweep = 30;
        var view = new GameObject("DrawMesh");
        view.SetActive(false);
        DrawMesh draw = view.AddComponent<DrawMesh>();
        draw.kernel = new TBKernel { name = "Tube", geom = KernelMesh() };
        draw.text = EngineHost.BuildPrefab(() => Label(new GameObject("label"), ""));
        view.SetActive(true);
    }

    // A section over the kernel's rings before the last (whose gap to a next ring is 0).
    static SectionInfo Section(Mesh kernel, int level)
    {
        return new SectionInfo
        {
            kernelMesh = kernel, kernelMeshPath = KernelPath, LODLevel = level,
            loops = Enumerable.Range(1, KernelRings - 1).Select(ring => new LoopData { loopPointer = ring }).ToArray()
        };
    }

    // The tube: the apex, then KernelRings rings of KernelSides sides (one vertex more, the seam's twin at u = 1),
    // normals inward, tangents round the ring.
    static Mesh KernelMesh()
    {
        var vertices = new List<Vector3> { new Vector3(0f, 0f, KernelGap) };
        var normals = new List<Vector3> { Vector3.back };
        var tangents = new List<Vector4> { new Vector4(1f, 0f, 0f, 1f) };
        var uv = new List<Vector2> { new Vector2(0.5f, 1f) };
        var triangles = new List<int>();
        for (int ring = 0; ring < KernelRings; ring++)
            for (int side = 0; side <= KernelSides; side++)
            {
                float angle = 2f * Mathf.PI * (side % KernelSides) / KernelSides;
                vertices.Add(new Vector3(KernelRadius * Mathf.Sin(angle), KernelRadius * Mathf.Cos(angle), -ring * KernelGap));
                normals.Add(new Vector3(-Mathf.Sin(angle), -Mathf.Cos(angle), 0f));
                tangents.Add(new Vector4(Mathf.Cos(angle), -Mathf.Sin(angle), 0f, 1f));
                uv.Add(new Vector2((float)side / KernelSides, -ring * KernelGap / 10f));
                int a = vertices.Count - 1;
                if (side == KernelSides)
                    continue;
                if (ring == 0)
                    triangles.AddRange(new[] { 0, a, a + 1 });
                if (ring + 1 < KernelRings)
                {
                    int c = a + KernelSides + 1;
                    triangles.AddRange(new[] { a, c, a + 1, a + 1, c, c + 1 });
                }
            }
        var mesh = new Mesh { name = "Tube" };
        mesh.vertices = vertices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.tangents = tangents.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles.ToArray();
        return mesh;
    }
}
