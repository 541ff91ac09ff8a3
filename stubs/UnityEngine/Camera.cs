// Stand-in for the Unity engine's UnityEngine.Camera, so the game runs headless on .NET: a simple perspective or
// orthographic camera model for the screen, viewport and world mappings, plus the once-a-frame mouse messages
// (OnMouseDown ...) and visibility messages (OnBecameVisible ..., OnPostRender) that Unity's player sends.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> created = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Camera() { created.Add(this); }

        // The enabled cameras on active objects, in the order they were made.
        internal static Camera[] Live()
        {
            created.RemoveAll(c => c.destroyed);
            return created.Where(c => c.owner != null && c.isEnabled && c.gameObject.activeInHierarchy).ToArray();
        }

        public static Camera main
        {
            get
            {
                Camera[] live = Live();
                return live.FirstOrDefault(c => c.tag == "MainCamera") ?? live.FirstOrDefault();
            }
        }
        public static Camera[] allCameras { get { return Live(); } }

        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.x), y0 = Mathf.Clamp01(r.y), x1 = Mathf.Clamp01(r.x + r.width), y1 = Mathf.Clamp01(r.y + r.height);
                return new Rect(x0 * Screen.width, y0 * Screen.height, (x1 - x0) * Screen.width, (y1 - y0) * Screen.height);
            }
        }
        public float aspect { get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; } }

        // Half the view's height at a distance along the view direction.
        float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
        // Camera space: origin at the camera, +Z the view direction; scale plays no part, as in Unity.
        Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }
        Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }

        Vector3 ScreenToViewport(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float hy = HalfHeight(v.z);
            return ToWorld(new Vector3((2f * v.x - 1f) * hy * aspect, (2f * v.y - 1f) * hy, v.z));
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = ToLocal(position);
            float hy = HalfHeight(l.z);
            return new Vector3((l.x / (hy * aspect) + 1f) * 0.5f, (l.y / hy + 1f) * 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        // The ray starts on the near plane, as Unity's does.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(start, orthographic ? transform.rotation * Vector3.forward : start - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewport(position)); }

        // Whether any part of a world box may be in view: not wholly beyond one of the six frustum planes.
        bool Sees(Bounds b)
        {
            Vector3 mn = b.min, mx = b.max;
            var pts = new Vector3[8];
            for (int i = 0; i < 8; i++)
                pts[i] = ToLocal(new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z));
            float a = aspect;
            return !(pts.All(p => p.z < nearClipPlane) || pts.All(p => p.z > farClipPlane)
                || pts.All(p => p.x > HalfHeight(p.z) * a) || pts.All(p => p.x < -HalfHeight(p.z) * a)
                || pts.All(p => p.y > HalfHeight(p.z)) || pts.All(p => p.y < -HalfHeight(p.z)));
        }

        static void SendAll(GameObject go, string message)
        {
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) if (mb) Messages.Send(mb, message);
        }

        static readonly string[] mouseMessages = { "OnMouseEnter", "OnMouseOver", "OnMouseExit", "OnMouseDown", "OnMouseDrag", "OnMouseUp", "OnMouseUpAsButton" };
        static readonly Dictionary<System.Type, bool> mouseTypes = new Dictionary<System.Type, bool>();
        static GameObject hovered, pressed;

        static bool WantsMouse(MonoBehaviour mb)
        {
            if (!mouseTypes.TryGetValue(mb.GetType(), out bool wants))
                mouseTypes[mb.GetType()] = wants = mouseMessages.Any(m => Messages.Has(mb, m));
            return wants;
        }

        // Before Update: the object under the mouse (nearest hit from the highest camera that hits) gets the
        // OnMouse messages; drag and up go to the object that got the down.
        internal static void ProcessMouseEvents()
        {
            if (hovered == null && pressed == null
                && !Collider.Live().Any(c => c.gameObject.GetComponents<MonoBehaviour>().Any(WantsMouse))) return;
            Vector3 mouse = Input.mousePosition;
            GameObject hit = null;
            foreach (Camera cam in Live().OrderByDescending(c => c.depth))
            {
                if (!cam.pixelRect.Contains(mouse)) continue;
                if (Physics.Raycast(cam.ScreenPointToRay(mouse), out RaycastHit h, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & ~(1 << 2)))
                {
                    hit = h.collider.gameObject;
                    break;
                }
            }
            if (hit != hovered)
            {
                if (hovered != null) SendAll(hovered, "OnMouseExit");
                hovered = hit;
                if (hit != null) SendAll(hit, "OnMouseEnter");
            }
            if (hovered != null) SendAll(hovered, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                pressed = hovered;
                if (pressed != null) SendAll(pressed, "OnMouseDown");
            }
            else if (pressed != null && Input.GetMouseButton(0)) SendAll(pressed, "OnMouseDrag");
            if (pressed != null && Input.GetMouseButtonUp(0))
            {
                GameObject up = pressed;
                pressed = null;
                SendAll(up, "OnMouseUp");
                if (up == hovered && up != null) SendAll(up, "OnMouseUpAsButton");
            }
        }

        static HashSet<Renderer> visible = new HashSet<Renderer>();

        // After LateUpdate: each enabled renderer that some camera can see is visible; changes are told to the
        // renderer's object; then each camera's behaviours get OnPostRender, in render (depth) order.
        internal static void RenderAll()
        {
            Camera[] cams = Live().OrderBy(c => c.depth).ToArray();
            var now = new HashSet<Renderer>();
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
            {
                if (!r.enabled) continue;
                int layerBit = 1 << r.gameObject.layer;
                Bounds b = r.bounds;
                if (cams.Any(c => (c.cullingMask & layerBit) != 0 && c.Sees(b))) now.Add(r);
            }
            foreach (Renderer r in visible)
                if (!now.Contains(r) && r) { r.isVisible = false; SendAll(r.gameObject, "OnBecameInvisible"); }
            foreach (Renderer r in now)
                if (!visible.Contains(r) && r) { r.isVisible = true; SendAll(r.gameObject, "OnBecameVisible"); }
            visible = now;
            foreach (Camera c in cams)
                if (c) foreach (MonoBehaviour mb in c.GetComponents<MonoBehaviour>()) if (mb && mb.isEnabled) Messages.Send(mb, "OnPostRender");
        }
    }
}
