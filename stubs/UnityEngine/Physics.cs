// Stand-in for Unity's physics queries (no registry serves UnityEngine): box colliders as world AABBs, triggers, overlap and ray casts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        internal bool Usable => !destroyed && go.Live;
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// Unity's BoxCollider also has a center offset, but here the box is always centred on the
        /// transform's origin.
        /// </summary>
        public Vector3 size { get; set; } = Vector3.one;

        // The AABB of the box's 8 corners through the full world transform (an affine map: center +- the three half-edge vectors).
        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 c = t.TransformPoint(Vector3.zero), half = size * 0.5f;
                Vector3 ax = t.TransformPoint(new Vector3(half.x, 0, 0)) - c;
                Vector3 ay = t.TransformPoint(new Vector3(0, half.y, 0)) - c;
                Vector3 az = t.TransformPoint(new Vector3(0, 0, half.z)) - c;
                var extents = new Vector3(Abs(ax.x) + Abs(ay.x) + Abs(az.x), Abs(ax.y) + Abs(ay.y) + Abs(az.y), Abs(ax.z) + Abs(ay.z) + Abs(az.z));
                return new Bounds(c, extents * 2);
            }
        }

        static float Abs(float f) => f < 0 ? -f : f;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public struct LayerMask
    {
        // Layer names by number, as a project's Tags and Layers settings hold them: Unity's built-in ones, and from 8 on the
        // project's own, which the host names.
        public static readonly string[] layers = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null }
            .Concat(new string[24]).ToArray();

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => layerName == null ? -1 : System.Array.IndexOf(layers, layerName);
    }

    public static class Physics
    {
        internal static readonly List<Collider> all = new List<Collider>();
        internal static readonly Dictionary<(int, int), (Collider, Collider)> contacts = new Dictionary<(int, int), (Collider, Collider)>();

        static List<Collider> Usable(int layerMask) => all.FindAll(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.Usable);

        // Trigger enter/exit for pairs with at least one trigger whose world bounds intersect.
        internal static void Step()
        {
            // Unlike Unity, no Rigidbody is needed for trigger messages, the layer collision
            // matrix is not consulted, and no OnTriggerStay is sent.
            List<Collider> live = Usable(-1);
            List<Bounds> bounds = live.Exists(c => c.isTrigger) ? live.ConvertAll(c => c.bounds) : null;
            var old = new Dictionary<(int, int), (Collider, Collider)>(contacts);
            contacts.Clear();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = 0; j < live.Count && live[i].isTrigger; j++)
                {
                    bool pair = !live[j].isTrigger || j > i;
                    if (pair && !ReferenceEquals(live[i].go, live[j].go) && bounds[i].Intersects(bounds[j]))
                    {
                        Collider a = live[i], b = live[j];
                        contacts[(a.GetInstanceID(), b.GetInstanceID())] = (a, b);
                        if (!old.Remove((a.GetInstanceID(), b.GetInstanceID())) && !old.Remove((b.GetInstanceID(), a.GetInstanceID())))
                        {
                            Message(a, b, "OnTriggerEnter");
                        }
                    }
                }
            }
            foreach ((Collider a, Collider b) in old.Values)
            {
                if (a.Usable && b.Usable)
                {
                    Message(a, b, "OnTriggerExit");
                }
            }
        }

        static void Message(Collider a, Collider b, string method)
        {
            if (a.Usable && b.Usable)
            {
                Host.SendToObject(a.gameObject, method, false, b);
            }
            if (a.Usable && b.Usable)
            {
                Host.SendToObject(b.gameObject, method, false, a);
            }
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            // Tests against the collider's world AABB, so a rotated box can count as overlapping
            // where Unity, which uses the box's own shape, would find no overlap.
            return Usable(layerMask).FindAll(c =>
            {
                Bounds b = c.bounds;
                Vector3 closest = Vector3.Max(b.min, Vector3.Min(b.max, position));
                return (closest - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        /// <summary>
        /// The default mask here is every layer, while Unity's default for Raycast and Linecast
        /// leaves out the Ignore Raycast layer (2). Hits are also found on world AABBs, not the
        /// rotated box.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Usable(layerMask))
            {
                if (Enter(ray, c.bounds, out float t) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t };
                }
            }
            return found;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = -1)
            => Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask);

        // Slab test; like Unity, a ray that starts inside a box does not hit it.
        static bool Enter(Ray ray, Bounds b, out float enter)
        {
            enter = 0;
            float exit = float.PositiveInfinity;
            bool inside = true;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis), lo = Axis(b.min, axis), hi = Axis(b.max, axis);
                inside &= o >= lo && o <= hi;
                if (d == 0)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            return !inside && enter <= exit;
        }

        static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }
}
