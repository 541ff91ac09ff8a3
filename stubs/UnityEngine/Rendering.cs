// Stand-in for the Unity engine's rendering classes (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh,
// Material, Shader, textures, GL, LOD, TextMesh, GUIText, LineRenderer, Light), so the game builds and runs headless
// on .NET. Nothing is drawn: these classes only hold their data. Renderer.bounds is computed from that data.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The setters here throw the value away and there is no getter, unlike Unity's BoneWeight,
    /// which stores bone indices and weights and lets them be read back.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    public class Renderer : Component
    {
        Material[] materialList = new Material[0];

        public bool enabled { get; set; } = true;
        // Set by the camera stand-in when it "sees" the renderer.
        [field: NonSerialized] public bool isVisible { get; internal set; }

        public Material sharedMaterial
        {
            get { return materialList.Length > 0 ? materialList[0] : null; }
            set
            {
                var list = (Material[])materialList.Clone();
                if (list.Length == 0) list = new Material[1];
                list[0] = value;
                materialList = list;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])materialList.Clone(); }
            set { materialList = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // Like Unity: the first read makes a copy of the shared material that only this renderer uses.
        // A renderer without any material gets a blank one.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared != null && shared.instanceOwner == this) return shared;
                var instance = shared != null ? new Material(shared) : new Material("");
                instance.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
                instance.instanceOwner = this;
                sharedMaterial = instance;
                return instance;
            }
            set { sharedMaterial = value; }
        }

        // World-space box, worked out on each read from the text, mesh or skin on this object.
        public Bounds bounds
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                if (text != null) return TransformBounds(text.LocalBounds(), transform.localToWorldMatrix);
                if (this is SkinnedMeshRenderer skin)
                {
                    Transform root = skin.rootBone != null ? skin.rootBone : transform;
                    return TransformBounds(skin.localBounds, root.localToWorldMatrix);
                }
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                    return TransformBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix);
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                result.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return result;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] boneList = new Transform[0];
        Bounds? ownBounds;

        public Transform[] bones
        {
            get { return (Transform[])boneList.Clone(); }
            set { boneList = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
        // Relative to rootBone; until set it is the mesh's own bounds.
        public Bounds localBounds
        {
            get { return ownBounds ?? (sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero)); }
            set { ownBounds = value; }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Like Unity: the first read makes a copy of the shared mesh that only this filter uses (a new mesh if none).
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && sharedMesh.instanceOwner == this) return sharedMesh;
                Mesh instance = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
                if (sharedMesh != null) instance.name = sharedMesh.name + " Instance";
                instance.instanceOwner = this;
                sharedMesh = instance;
                return instance;
            }
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { set { } }
        public float weight0 { set { } }
    }

    public sealed class Mesh : Object
    {
        internal MeshFilter instanceOwner;
        Vector3[] vertexArray = new Vector3[0];
        Vector3[] normalArray = new Vector3[0];
        Vector4[] tangentArray = new Vector4[0];
        Vector2[] uvArray = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Bounds meshBounds;

        public Mesh() { }

        // Arrays are copied in and out, as Unity does.
        public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])tangentArray.Clone(); } set { tangentArray = (Vector4[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = (Vector2[])value.Clone(); } }
        /// <summary>
        /// Bind poses and bone weights are discarded in this stub, whereas Unity keeps them on the
        /// mesh and returns them from getters.
        /// </summary>
        public Matrix4x4[] bindposes { set { } }
        public BoneWeight[] boneWeights { set { } }
        public int vertexCount { get { return vertexArray.Length; } }
        public Bounds bounds { get { return meshBounds; } }

        // All submeshes one after the other; setting it leaves a single submesh.
        public int[] triangles
        {
            get { return subMeshes.SelectMany(t => t).ToArray(); }
            set
            {
                // Any indices are accepted here, unlike Unity, which logs an error and rejects a
                // triangle list that is not a multiple of three or that refers past the vertex
                // count.
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }
        public int subMeshCount
        {
            // This property only has a setter here, while Unity's subMeshCount can also be read.
            set
            {
                var list = subMeshes.Take(value).ToList();
                while (list.Count < value) list.Add(new int[0]);
                subMeshes = list;
            }
        }
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            var list = new List<int[]>(subMeshes);
            list[submesh] = (int[])triangles.Clone();
            subMeshes = list;
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { meshBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray) b.Encapsulate(v);
            meshBounds = b;
        }
        public void MarkDynamic() { }

        internal Mesh Copy()
        {
            var copy = (Mesh)MemberwiseClone();
            copy.instanceOwner = null;
            return copy;
        }

        // Simple real geometry for GameObject.CreatePrimitive, sized like Unity's primitives.
        internal static Mesh Primitive(PrimitiveType type)
        {
            var b = new MeshBuilder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
                        b.Grid(n * 0.5f, n, Vector3.up, 1f, 1f, 1, 1);
                    b.Grid(Vector3.up * 0.5f, Vector3.up, Vector3.forward, 1f, 1f, 1, 1);
                    b.Grid(Vector3.down * 0.5f, Vector3.down, Vector3.forward, 1f, 1f, 1, 1);
                    break;
                case PrimitiveType.Quad:
                    b.Grid(Vector3.zero, Vector3.back, Vector3.up, 1f, 1f, 1, 1);
                    break;
                case PrimitiveType.Plane:
                    b.Grid(Vector3.zero, Vector3.up, Vector3.forward, 10f, 10f, 10, 10);
                    break;
                case PrimitiveType.Sphere:
                    b.Lathe(0.5f, 0f, 0f);
                    break;
                case PrimitiveType.Capsule:
                    b.Lathe(0.5f, 0.5f, -0.5f);
                    break;
                case PrimitiveType.Cylinder:
                    b.Cylinder(0.5f, 1f);
                    break;
            }
            var mesh = b.Build();
            mesh.name = type.ToString();
            return mesh;
        }

        // Collects vertices and clockwise (Unity front-face) triangles for the primitives.
        class MeshBuilder
        {
            const int Segments = 24, Rings = 16;
            readonly List<Vector3> verts = new List<Vector3>();
            readonly List<Vector3> norms = new List<Vector3>();
            readonly List<Vector4> tans = new List<Vector4>();
            readonly List<Vector2> uvs = new List<Vector2>();
            readonly List<int> tris = new List<int>();

            void Add(Vector3 p, Vector3 n, Vector3 tangent, Vector2 uv)
            {
                verts.Add(p); norms.Add(n); tans.Add(new Vector4(tangent.x, tangent.y, tangent.z, -1f)); uvs.Add(uv);
            }
            void Quad(int topLeft, int topRight, int bottomLeft, int bottomRight)
            {
                tris.AddRange(new[] { topLeft, topRight, bottomRight, topLeft, bottomRight, bottomLeft });
            }

            // A flat grid facing n; up is screen-up seen from the front, right = n x up.
            internal void Grid(Vector3 center, Vector3 n, Vector3 up, float width, float height, int segU, int segV)
            {
                Vector3 right = Vector3.Cross(n, up);
                int start = verts.Count;
                for (int j = 0; j <= segV; j++)
                    for (int i = 0; i <= segU; i++)
                    {
                        float u = (float)i / segU, v = (float)j / segV;
                        Add(center + right * ((u - 0.5f) * width) + up * ((v - 0.5f) * height), n, right, new Vector2(u, v));
                    }
                for (int j = 0; j < segV; j++)
                    for (int i = 0; i < segU; i++)
                    {
                        int bl = start + j * (segU + 1) + i, tl = bl + segU + 1;
                        Quad(tl, tl + 1, bl, bl + 1);
                    }
            }

            // Rows of rings around the y axis, top to bottom.
            void Rows(List<(float y, float radius, Vector3 normalUp)> rows)
            {
                for (int r = 0; r < rows.Count; r++)
                {
                    int start = verts.Count;
                    for (int s = 0; s <= Segments; s++)
                    {
                        float phi = 2f * Mathf.PI * s / Segments;
                        var dir = new Vector3(Mathf.Cos(phi), 0f, Mathf.Sin(phi));
                        Vector3 n = (dir * rows[r].normalUp.x + Vector3.up * rows[r].normalUp.y).normalized;
                        Add(dir * rows[r].radius + Vector3.up * rows[r].y, n, new Vector3(-Mathf.Sin(phi), 0f, Mathf.Cos(phi)),
                            new Vector2((float)s / Segments, 1f - (float)r / (rows.Count - 1)));
                    }
                    if (r == 0) continue;
                    int prev = start - (Segments + 1);
                    for (int s = 0; s < Segments; s++) Quad(prev + s, prev + s + 1, start + s, start + s + 1);
                }
            }

            // A sphere of the radius; the upper half is raised by topOffset and the lower moved by bottomOffset (capsule).
            internal void Lathe(float radius, float topOffset, float bottomOffset)
            {
                var rows = new List<(float, float, Vector3)>();
                for (int i = 0; i <= Rings; i++)
                {
                    float theta = Mathf.PI * i / Rings;
                    float s = Mathf.Sin(theta), c = Mathf.Cos(theta);
                    bool upper = i <= Rings / 2, lower = i >= Rings / 2;
                    if (upper) rows.Add((c * radius + topOffset, s * radius, new Vector3(s, c, 0f)));
                    if (lower && (!upper || topOffset != bottomOffset)) rows.Add((c * radius + bottomOffset, s * radius, new Vector3(s, c, 0f)));
                }
                Rows(rows);
            }

            internal void Cylinder(float radius, float halfHeight)
            {
                Rows(new List<(float, float, Vector3)> { (halfHeight, radius, Vector3.right), (-halfHeight, radius, Vector3.right) });
                foreach (float sign in new[] { 1f, -1f })
                {
                    int center = verts.Count;
                    Vector3 n = Vector3.up * sign;
                    Add(n * halfHeight, n, Vector3.right, new Vector2(0.5f, 0.5f));
                    for (int s = 0; s <= Segments; s++)
                    {
                        float phi = 2f * Mathf.PI * s / Segments;
                        var dir = new Vector3(Mathf.Cos(phi), 0f, Mathf.Sin(phi));
                        Add(dir * radius + n * halfHeight, n, Vector3.right, new Vector2(0.5f + dir.x * 0.5f, 0.5f + dir.z * 0.5f));
                    }
                    for (int s = 0; s < Segments; s++)
                    {
                        int a = center + 1 + s, b = a + 1;
                        if (sign > 0) tris.AddRange(new[] { center, b, a });
                        else tris.AddRange(new[] { center, a, b });
                    }
                }
            }

            internal Mesh Build()
            {
                var mesh = new Mesh();
                mesh.vertices = verts.ToArray();
                mesh.normals = norms.ToArray();
                mesh.tangents = tans.ToArray();
                mesh.uv = uvs.ToArray();
                mesh.triangles = tris.ToArray();
                return mesh;
            }
        }
    }

    public class Shader : Object
    {
        internal Shader(string name) { this.name = name; }
    }

    // Properties live in dictionaries keyed by their shader names (_Color, _MainTex).
    public class Material : Object
    {
        internal Renderer instanceOwner;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        // The shader source is not compiled; only its name ("Shader \"Name\" {...}") is kept.
        public Material(string contents)
        {
            string shaderName = "";
            int open = contents.IndexOf('"');
            int close = open < 0 ? -1 : contents.IndexOf('"', open + 1);
            if (close > open) shaderName = contents.Substring(open + 1, close - open - 1);
            shader = new Shader(shaderName);
        }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            mainTextureOffset = source.mainTextureOffset;
        }

        public Shader shader { get; set; }
        public Color color { get { return colors.TryGetValue("_Color", out Color c) ? c : Color.white; } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return textures.TryGetValue("_MainTex", out Texture t) ? t : null; } set { textures["_MainTex"] = value; } }
        public Vector2 mainTextureOffset { get; set; }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        /// <summary>
        /// This always reports success and activates nothing, where Unity returns false when the
        /// pass should not be rendered.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Texture : Object
    {
        internal int texWidth, texHeight;
        public int width { get { return texWidth; } }
        public int height { get { return texHeight; } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { texWidth = width; texHeight = height; }

        // A real PNG of the texture's size; there are no pixels kept, so the image is opaque black.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteInt(chunk, 8 + data.Length, (int)~crc);
            s.Write(chunk, 0, chunk.Length);
        }
    }

    public class RenderTexture : Texture { }

    // Immediate-mode drawing: nothing is drawn.
    public sealed class GL
    {
        public const int LINES = 1;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        /// <summary>
        /// This is fixed at 1 with no setter here, while Unity's TextMesh lets lineSpacing be set.
        /// </summary>
        public float lineSpacing { get; } = 1f;
        /// <summary>
        /// Color and alignment are dropped in this stub, unlike Unity's TextMesh, which stores them
        /// and returns them on read.
        /// </summary>
        public Color color { set { } }
        public TextAlignment alignment { set { } }
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

        // Rough local box of the text: 0.06 per character and 0.1 per line for each unit of size, placed by anchor.
        internal Bounds LocalBounds()
        {
            if (string.IsNullOrEmpty(text)) return new Bounds(Vector3.zero, Vector3.zero);
            string[] lines = text.Split('\n');
            float size = characterSize * (fontSize == 0 ? 13 : fontSize);
            float width = lines.Max(l => l.Length) * size * 0.06f;
            float height = lines.Length * size * 0.1f * lineSpacing;
            int column = (int)anchor % 3, row = (int)anchor / 3;
            float x = column == 0 ? width / 2f : column == 1 ? 0f : -width / 2f;
            float y = row == 0 ? -height / 2f : row == 1 ? 0f : height / 2f;
            return new Bounds(new Vector3(x, y, 0f), new Vector3(width, height, 0f));
        }
    }

    public class GUIText : Behaviour
    {
        /// <summary>
        /// Text assigned here is discarded, while Unity's GUIText keeps and displays it.
        /// </summary>
        public string text { set { } }
    }

    public class LineRenderer : Renderer
    {
        public int positionCount { get { return points.Length; } }
        /// <summary>
        /// The widths are ignored here, while Unity's LineRenderer stores them for drawing the
        /// line.
        /// </summary>
        public void SetWidth(float start, float end) { }
        Vector3[] points = new Vector3[2];
        public void SetVertexCount(int count) { System.Array.Resize(ref points, count); }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public class Light : Behaviour
    {
        public float range { get; set; } = 10f;
        /// <summary>
        /// The color is thrown away and cannot be read back, unlike Unity's Light.
        /// </summary>
        public Color color { set { } }
    }
}
