// Stand-in for the Unity engine's physics classes (Collider and its shapes, Rigidbody, Collision, RaycastHit,
// LayerMask, Physics), so the game runs headless on .NET. Nothing is simulated beyond moving bodies by their
// velocity and gravity: ray casts and overlaps test the colliders' boxes (spheres as spheres), and overlapping
// pairs get Unity's trigger and collision messages, with no collision response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// Always the collider's own transform here, whereas Unity gives the transform of the hit
        /// collider's attached Rigidbody when it has one.
        /// </summary>
        public Transform transform { get { return collider ? collider.transform : null; } }
    }

    public struct LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "PerspHUD", "OrthoHUD", "Terrain", "DummyTerrain", "Floater", "DropPlane", "Architect", "StopOnBounds",
            "ArchiDrop", "PropLayer", "Pickup", "KnotStart", "WorldMapVRButton", "TrackHide"
        };
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
        /// <summary>
        /// Layer names come from the fixed table above rather than from the project's settings as
        /// in Unity; an unknown or null name gives -1, which matches Unity.
        /// </summary>
        public static int NameToLayer(string layerName) { return layerName == null ? -1 : System.Array.IndexOf(names, layerName); }
    }

    public class Collider : Component
    {
        static readonly List<Collider> created = new List<Collider>();
        static int made;
        internal readonly int serial = made++;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Collider() { created.Add(this); }

        // The enabled colliders on active scene objects.
        internal static List<Collider> Live()
        {
            created.RemoveAll(c => c.destroyed);
            return created.Where(c => c.owner != null && c.enabled && c.gameObject.activeInHierarchy).ToList();
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        // The shape's box in the object's own space.
        internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.zero); }
        internal virtual Bounds WorldBounds() { return Renderer.TransformBounds(LocalBox(), transform.localToWorldMatrix); }
        public Bounds bounds { get { return WorldBounds(); } }

        // A ray (unit direction) entering the shape from outside within maxDistance; one starting inside misses, as in Unity.
        internal virtual bool Hit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Bounds box = LocalBox();
            if (!Physics.Slab(toLocal.MultiplyPoint3x4(origin), toLocal.MultiplyVector(direction), box.min, box.max, out float t, out int axis, out float sign)
                || t > maxDistance) return false;
            // The face normal through the inverse transpose: component j is the face axis of toLocal applied to unit j.
            Vector3 cx = toLocal.MultiplyVector(Vector3.right), cy = toLocal.MultiplyVector(Vector3.up), cz = toLocal.MultiplyVector(Vector3.forward);
            Vector3 n = axis == 0 ? new Vector3(cx.x, cy.x, cz.x) : axis == 1 ? new Vector3(cx.y, cy.y, cz.y) : new Vector3(cx.z, cy.z, cz.z);
            hit = new RaycastHit { point = origin + direction * t, normal = (n * sign).normalized, distance = t, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Bounds LocalBox() { return new Bounds(center, size); }

        // As the engine does for a new box: fitted to what its object draws (a text or a mesh), if anything.
        internal void Fit()
        {
            TextMesh text = GetComponent<TextMesh>();
            MeshFilter filter = GetComponent<MeshFilter>();
            Bounds? drawn = text != null ? text.LocalBounds() : filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : (Bounds?)null;
            if (drawn.HasValue && drawn.Value.size != Vector3.zero) { center = drawn.Value.center; size = drawn.Value.size; }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }

        internal Vector3 WorldCenter() { return transform.TransformPoint(center); }
        internal float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
        internal override Bounds WorldBounds() { return new Bounds(WorldCenter(), Vector3.one * (2f * WorldRadius())); }

        internal override bool Hit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = WorldCenter(), o = origin - c;
            float r = WorldRadius(), b = Vector3.Dot(o, direction), k = o.sqrMagnitude - r * r;
            if (k <= 0f || b > 0f) return false;
            float disc = b * b - k;
            if (disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t > maxDistance) return false;
            Vector3 p = origin + direction * t;
            hit = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = this };
            return true;
        }
    }

    // Tested as its enclosing box.
    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// Radius, height, direction and center are read-only and keep these defaults, unlike
        /// Unity, where all four can be set. Every capsule here is therefore a box 1 unit wide and
        /// 2 units tall along Y, centered on its object.
        /// </summary>
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        public int direction { get; } = 1;
        public Vector3 center { get; }
        internal override Bounds LocalBox()
        {
            float d = 2f * radius, h = Mathf.Max(height, d);
            return new Bounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
        }
    }

    // Tested as the mesh's box.
    // Its triangles (both faces): rays hit the nearest, a box touches one that crosses it.
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBox() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }

        IEnumerable<Vector3[]> Triangles()
        {
            Vector3[] v = sharedMesh.vertices;
            int[] t = sharedMesh.triangles;
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i + 2 < t.Length; i += 3)
                yield return new[] { m.MultiplyPoint3x4(v[t[i]]), m.MultiplyPoint3x4(v[t[i + 1]]), m.MultiplyPoint3x4(v[t[i + 2]]) };
        }

        internal override bool Hit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null) return false;
            float best = maxDistance;
            foreach (Vector3[] tri in Triangles())
            {
                Vector3 e1 = tri[1] - tri[0], e2 = tri[2] - tri[0], p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-8f) continue;
                Vector3 o = origin - tri[0], q = Vector3.Cross(o, e1);
                float u = Vector3.Dot(o, p) / det, w = Vector3.Dot(direction, q) / det, d = Vector3.Dot(e2, q) / det;
                if (u < 0f || w < 0f || u + w > 1f || d < 0f || d > best) continue;
                best = d;
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                hit = new RaycastHit { point = origin + direction * d, normal = Vector3.Dot(n, direction) > 0f ? -n : n, distance = d, collider = this };
            }
            return hit.collider != null;
        }

        // A triangle whose box meets the box and whose plane passes through it.
        internal bool Touches(Bounds box)
        {
            if (sharedMesh == null || !bounds.Intersects(box)) return false;
            foreach (Vector3[] tri in Triangles())
            {
                var triBox = new Bounds(tri[0], Vector3.zero);
                triBox.Encapsulate(tri[1]);
                triBox.Encapsulate(tri[2]);
                if (!triBox.Intersects(box)) continue;
                Vector3 n = Vector3.Cross(tri[1] - tri[0], tri[2] - tri[0]).normalized, e = box.extents;
                if (Mathf.Abs(Vector3.Dot(n, box.center - tri[0])) <= e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z)) return true;
            }
            return false;
        }
    }

    public class Rigidbody : Component
    {
        static readonly List<Rigidbody> created = new List<Rigidbody>();

        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        /// <summary>
        /// Assigning freezeRotation has no effect and it cannot be read, unlike Unity, where it is
        /// a readable flag; this stub never changes rotation anyway.
        /// </summary>
        public bool freezeRotation { set { } }
        /// <summary>
        /// Mass is fixed at 1 and cannot be set, unlike Unity. Force and Impulse modes in AddForce
        /// therefore give the same change as Acceleration and VelocityChange.
        /// </summary>
        public float mass { get; } = 1f;
        /// <summary>
        /// Drag is fixed at 0 and cannot be set, unlike Unity, so the drag step in Step never runs.
        /// </summary>
        public float drag { get; }

        public Rigidbody() { created.Add(this); }

        internal static List<Rigidbody> Live()
        {
            created.RemoveAll(b => b.destroyed);
            return created.Where(b => b.owner != null && b.gameObject.activeInHierarchy).ToList();
        }

        // Forces act over one physics step at once.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                // Unity gathers forces and applies them in the next simulation step. Here the
                // velocity changes at once, so assigning velocity later in the same frame
                // overwrites the force.
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    public class Collision
    {
        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        public GameObject gameObject { get { return collider.gameObject; } }

        internal Collision(Collider other, Collider self)
        {
            collider = other;
            relativeVelocity = Physics.VelocityOf(self) - Physics.VelocityOf(other);
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Read-only here, unlike Unity, where Physics.gravity can be assigned; the value matches
        /// Unity's default.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        // Slab test of a ray against a box; the entry distance, axis and the face normal's sign along it.
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float enter, out int axis, out float sign)
        {
            float[] O = { o.x, o.y, o.z }, D = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            float exit = float.PositiveInfinity;
            enter = float.NegativeInfinity;
            axis = -1;
            sign = 1f;
            for (int i = 0; i < 3; i++)
            {
                if (D[i] == 0f)
                {
                    if (O[i] < lo[i] || O[i] > hi[i]) return false;
                    continue;
                }
                float t0 = (lo[i] - O[i]) / D[i], t1 = (hi[i] - O[i]) / D[i];
                if (t0 > t1) { float s = t0; t0 = t1; t1 = s; }
                if (t0 > enter) { enter = t0; axis = i; sign = D[i] > 0f ? -1f : 1f; }
                if (t1 < exit) exit = t1;
            }
            return axis >= 0 && enter <= exit && enter >= 0f;
        }

        static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider c in Collider.Live())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Hit(origin, dir, maxDistance, out RaycastHit hit))
                    yield return hit;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (RaycastHit hit in Cast(origin, direction, distance, layerMask))
                if (!found || hit.distance < hitInfo.distance) { hitInfo = hit; found = true; }
            return found;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
        }
        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, distance, layerMask).ToArray();
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
        }

        // Colliders whose shape (a sphere as a sphere, others as their world box) reaches into the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Collider.Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Touches(c, c.bounds, position, radius)).ToArray();
        }

        static bool Touches(Collider c, Bounds box, Vector3 center, float radius)
        {
            if (c is SphereCollider s) return (s.WorldCenter() - center).magnitude <= s.WorldRadius() + radius;
            Vector3 mn = box.min, mx = box.max;
            var nearest = new Vector3(Mathf.Clamp(center.x, mn.x, mx.x), Mathf.Clamp(center.y, mn.y, mx.y), Mathf.Clamp(center.z, mn.z, mx.z));
            return (nearest - center).magnitude <= radius;
        }

        static bool Overlap(Collider a, Bounds boxA, Collider b, Bounds boxB)
        {
            if (a is MeshCollider ma) return ma.Touches(boxB);
            if (b is MeshCollider mb) return mb.Touches(boxA);
            if (a is SphereCollider sa) return Touches(b, boxB, sa.WorldCenter(), sa.WorldRadius());
            if (b is SphereCollider sb) return Touches(a, boxA, sb.WorldCenter(), sb.WorldRadius());
            return boxA.Intersects(boxB);
        }

        internal static Vector3 VelocityOf(Collider c)
        {
            Rigidbody body = c.attachedRigidbody;
            return body != null ? body.velocity : Vector3.zero;
        }

        // Pairs touching after the last step: (lower serial, higher serial, trigger pair?).
        static HashSet<(Collider, Collider, bool)> touching = new HashSet<(Collider, Collider, bool)>();

        // After each FixedUpdate: moves the dynamic bodies, then sends the trigger and collision messages of the
        // pairs that began or ended touching. A pair needs a body on one side; a pair with no trigger needs a
        // non-kinematic body. As in Unity, a pair that ends by a collider going away gets no exit message.
        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Rigidbody.Live())
            {
                if (body.isKinematic) continue;
                if (body.useGravity) body.velocity += gravity * dt;
                if (body.drag > 0f) body.velocity *= Mathf.Clamp01(1f - body.drag * dt);
                body.transform.position += body.velocity * dt;
            }
            List<Collider> all = Collider.Live();
            Rigidbody[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = all.Select(c => c.bounds).ToArray();
            var now = new HashSet<(Collider, Collider, bool)>();
            for (int i = 0; i < all.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    if (j == i || bodies[j] != null && j < i || bodies[j] == bodies[i]) continue;
                    bool trigger = all[i].isTrigger || all[j].isTrigger;
                    if (!trigger && bodies[i].isKinematic && (bodies[j] == null || bodies[j].isKinematic)) continue;
                    if (!Overlap(all[i], boxes[i], all[j], boxes[j])) continue;
                    now.Add(all[i].serial < all[j].serial ? (all[i], all[j], trigger) : (all[j], all[i], trigger));
                }
            }
            var live = new HashSet<Collider>(all);
            (Collider, Collider, bool)[] ended = touching.Where(p => !now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)).ToArray();
            (Collider, Collider, bool)[] began = now.Where(p => !touching.Contains(p)).ToArray();
            touching = now;
            foreach (var p in now) if (!p.Item3) { Rest(p.Item1, p.Item2); Rest(p.Item2, p.Item1); }
            foreach (var p in ended) Tell(p.Item1, p.Item2, p.Item3 ? "OnTriggerExit" : "OnCollisionExit", p.Item3);
            foreach (var p in began) Tell(p.Item1, p.Item2, p.Item3 ? "OnTriggerEnter" : "OnCollisionEnter", p.Item3);
        }

        // A falling body comes to rest on a static collider it sinks into from above: it stays just touching its top.
        static void Rest(Collider self, Collider ground)
        {
            Rigidbody body = self.attachedRigidbody;
            if (body == null || body.isKinematic || !body.useGravity || ground.attachedRigidbody != null || body.velocity.y > 0f) return;
            Bounds box = self.bounds, under = ground.bounds;
            if (box.center.y < under.max.y) return;
            body.transform.position += Vector3.up * (under.max.y - box.min.y - 0.001f);
            body.velocity = new Vector3(body.velocity.x, 0f, body.velocity.z);
        }

        // Both sides hear of each other: the collider's object, and its body's object when that is another one.
        static void Tell(Collider a, Collider b, string message, bool trigger)
        {
            Tell(a, message, trigger ? (object)b : new Collision(b, a));
            Tell(b, message, trigger ? (object)a : new Collision(a, b));
        }
        static void Tell(Collider self, string message, object arg)
        {
            if (!self) return;
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) if (mb) Messages.Send(mb, message, arg);
        }
    }
}
