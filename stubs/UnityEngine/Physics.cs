// Stand-in for UnityEngine's physics: Physics, Ray, RaycastHit, LayerMask, the colliders and the
// CharacterController. There are no rigid bodies and no collision response. Each collider's
// world-space shape (from its transform) is a distance function: casts march a ray against it,
// overlaps compare distances, nearest hit first. A trigger collider sends OnTriggerEnter and
// OnTriggerExit to the scripts of both objects when another collider starts or stops touching it
// (as in Unity, a collider that is disabled or destroyed leaves without an exit).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Trigger colliders are always hit here, because there is no QueryTriggerInteraction
        /// argument and no Physics.queriesHitTriggers setting; in Unity either one can turn them
        /// off.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = Cast(ray, maxDistance, layerMask, null).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();
        }

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        /// <summary>Sphere tracing inside each collider's bounding sphere; nearest hit first. A
        /// collider that holds the origin is not hit, as in Unity.</summary>
        internal static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, Func<Collider, bool> skip)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask))
            {
                if ((skip != null && skip(c)) || c.Distance(ray.origin) <= 0f) continue;
                Vector3 center;
                float radius;
                c.Bound(out center, out radius);
                var oc = center - ray.origin;
                float along = Vector3.Dot(oc, ray.direction), miss = oc.sqrMagnitude - along * along;
                if (miss > radius * radius) continue;
                float half = Mathf.Sqrt(radius * radius - miss);
                float t = Math.Max(0f, along - half), end = Math.Min(maxDistance, along + half);
                // Hits are approximate: the point lies within 1e-4 of the surface rather than on
                // it, and a ray that needs more than 256 steps to reach a shape reports no hit,
                // whereas Unity computes exact intersections.
                for (int i = 0; i < 256 && t <= end; i++)
                {
                    var p = ray.GetPoint(t);
                    float d = c.Distance(p);
                    if (d < 1e-4f) { hits.Add(new RaycastHit(c, p, c.Normal(p), t)); break; }
                    t += d;
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }

    public struct Ray
    {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
    }

    public struct RaycastHit
    {
        private Collider _collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            _collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return _collider; } }
        public Transform transform { get { return _collider == null ? null : _collider.transform; } }
    }

    /// <summary>Layers by name: Unity's built-in ones and the project's (the project settings are
    /// not in the scripts; the two ground masks the code casts with, 2048 and 4096, are layers 11
    /// and 12).</summary>
    public struct LayerMask
    {
        private static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "AllyLayer", "EnemyLayer", "Area", "PropLayer", "Terrain", "TouchLayer", "AllyConstraint", "UnitsConstraints"
        };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < Names.Length ? Names[layer] : string.Empty; }
    }

    /// <summary>
    /// Trigger contacts are checked once per frame here, not in Unity's fixed physics step, so
    /// their timing differs when a frame holds several fixed steps or none.
    /// </summary>
    public abstract class Collider : Component, IFrameTick
    {
        private readonly List<Collider> _touching = new List<Collider>();
        private int _tickFrame = -2;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>Signed distance from a world point to the shape (negative inside).</summary>
        internal abstract float Distance(Vector3 p);

        /// <summary>A world sphere that holds the shape.</summary>
        internal abstract void Bound(out Vector3 center, out float radius);

        internal Vector3 Normal(Vector3 p)
        {
            const float h = 1e-3f;
            return new Vector3(Distance(p + Vector3.right * h) - Distance(p - Vector3.right * h),
                Distance(p + Vector3.up * h) - Distance(p - Vector3.up * h),
                Distance(p + Vector3.forward * h) - Distance(p - Vector3.forward * h)).normalized;
        }

        private Vector3 Closest(Vector3 p)
        {
            float d = Distance(p);
            return d <= 0f ? p : p - Normal(p) * d;
        }

        /// <summary>Two convex shapes touch when alternate projections meet.</summary>
        private bool Touches(Collider other)
        {
            Vector3 ca, cb;
            float ra, rb;
            Bound(out ca, out ra);
            other.Bound(out cb, out rb);
            if ((ca - cb).magnitude > ra + rb) return false;
            var p = cb;
            for (int i = 0; i < 12; i++)
            {
                var q = Closest(p);
                if (other.Distance(q) <= 1e-3f) return true;
                p = other.Closest(q);
                if (Distance(p) <= 1e-3f) return true;
            }
            return false;
        }

        void IFrameTick.FrameTick()
        {
            if (!isTrigger || !enabled) { _touching.Clear(); return; }
            if (_tickFrame != Time.frameCount - 1) _touching.Clear();
            _tickFrame = Time.frameCount;
            // No Rigidbody is needed here, and any enabled collider touching this trigger counts;
            // Unity sends trigger messages only when one of the two objects has a Rigidbody.
            var now = Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && !c.transform.IsChildOf(transform) && !transform.IsChildOf(c.transform) && Touches(c)).ToList();
            foreach (var gone in _touching.Where(c => !now.Contains(c)).ToArray())
            {
                _touching.Remove(gone);
                if (gone != null && gone.enabled && gone.gameObject.activeInHierarchy) Notify("OnTriggerExit", gone);
            }
            foreach (var c in now.Where(c => !_touching.Contains(c)))
            {
                _touching.Add(c);
                Notify("OnTriggerEnter", c);
            }
        }

        private void Notify(string message, Collider other)
        {
            foreach (var mb in gameObject.GetComponents<MonoBehaviour>()) if (mb) Messages.Send(mb, message, other);
            foreach (var mb in other.gameObject.GetComponents<MonoBehaviour>()) if (mb) Messages.Send(mb, message, this);
        }

        internal Vector3 AbsScale
        {
            get { var s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); }
        }

        /// <summary>A capsule's world segment (a to b) and radius.</summary>
        internal void Capsule(Vector3 center, float radius, float height, int axis, out Vector3 a, out Vector3 b, out float r)
        {
            var s = AbsScale;
            float along = axis == 0 ? s.x : axis == 1 ? s.y : s.z;
            r = radius * (axis == 0 ? Math.Max(s.y, s.z) : axis == 1 ? Math.Max(s.x, s.z) : Math.Max(s.x, s.y));
            float half = Math.Max(height * along * 0.5f - r, 0f);
            var dir = transform.rotation * (axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward);
            var c = transform.TransformPoint(center);
            a = c - dir * half;
            b = c + dir * half;
        }

        internal static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b, float r)
        {
            var ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return (p - (a + ab * t)).magnitude - r;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void Bound(out Vector3 c, out float r)
        {
            var s = AbsScale;
            c = transform.TransformPoint(center);
            r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
        }

        internal override float Distance(Vector3 p)
        {
            Vector3 c;
            float r;
            Bound(out c, out r);
            return (p - c).magnitude - r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void Bound(out Vector3 c, out float r)
        {
            c = transform.TransformPoint(center);
            r = Vector3.Scale(size, AbsScale).magnitude * 0.5f;
        }

        internal override float Distance(Vector3 p)
        {
            var h = Vector3.Scale(size, AbsScale) * 0.5f;
            var q = Quaternion.Inverse(transform.rotation) * (p - transform.TransformPoint(center));
            var d = new Vector3(Math.Abs(q.x) - h.x, Math.Abs(q.y) - h.y, Math.Abs(q.z) - h.z);
            return Vector3.Max(d, Vector3.zero).magnitude + Math.Min(Math.Max(d.x, Math.Max(d.y, d.z)), 0f);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override void Bound(out Vector3 c, out float r)
        {
            Vector3 a, b;
            Capsule(center, radius, height, direction, out a, out b, out r);
            c = (a + b) * 0.5f;
            r += (b - a).magnitude * 0.5f;
        }

        internal override float Distance(Vector3 p)
        {
            Vector3 a, b;
            float r;
            Capsule(center, radius, height, direction, out a, out b, out r);
            return SegmentDistance(p, a, b, r);
        }
    }

    /// <summary>A standing capsule moved by the code. Flat-ground rule: the floor is the nearest
    /// solid surface straight under it (or y = 0 when there is none); a move never sinks the
    /// capsule's foot below the floor, and a downward or level move that ends within the skin
    /// width of the floor is grounded and set on it.</summary>
    public class CharacterController : Collider
    {
        private const float SkinWidth = 0.08f;
        private float _fallSpeed;

        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool isGrounded { get; private set; }

        internal override void Bound(out Vector3 c, out float r)
        {
            Vector3 a, b;
            Capsule(center, radius, height, 1, out a, out b, out r);
            c = (a + b) * 0.5f;
            r += (b - a).magnitude * 0.5f;
        }

        internal override float Distance(Vector3 p)
        {
            Vector3 a, b;
            float r;
            Capsule(center, radius, height, 1, out a, out b, out r);
            return SegmentDistance(p, a, b, r);
        }

        /// <summary>
        /// Only the vertical floor rule applies here: the capsule passes through walls and ceilings
        /// and the call returns nothing, while Unity's Move slides along colliders, climbs steps
        /// and slopes, and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var t = transform;
            t.position += motion;
            var c = t.TransformPoint(center);
            float foot = c.y - height * AbsScale.y * 0.5f;
            var below = Physics.Cast(new Ray(c, Vector3.down), float.PositiveInfinity, Physics.DefaultRaycastLayers,
                x => x.isTrigger || x.transform.IsChildOf(t)).FirstOrDefault();
            // In Unity a controller with nothing under it keeps falling, with no floor at y = 0.
            float floor = below.collider != null ? below.point.y : 0f;
            isGrounded = foot <= floor + SkinWidth && motion.y <= 0f;
            if (foot < floor || isGrounded) t.position += new Vector3(0f, floor - foot, 0f);
        }

        /// <summary>Moves at the speed along the ground, falling with gravity; true when grounded.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            _fallSpeed = isGrounded ? 0f : _fallSpeed + Physics.gravity.y * Time.deltaTime;
            Move(new Vector3(speed.x, _fallSpeed, speed.z) * Time.deltaTime);
            return isGrounded;
        }
    }
}
