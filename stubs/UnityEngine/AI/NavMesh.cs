// Stand-in for UnityEngine.AI (NavMesh, NavMeshAgent, NavMeshHit, OffMeshLink, OffMeshLinkData).
// No navigation mesh is baked: the walkable ground is the flat plane y = 0, open everywhere, so a
// path is the straight line to the destination. An agent moves its transform along it each frame
// at its speed, and crosses an off-mesh link whose start it reaches on its way.
using UnityEngine.StandIn;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public int mask { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal const int Walkable = 1;

        /// <summary>The nearest point of the ground plane, when it lies within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            bool found = (areaMask & Walkable) != 0 && Mathf.Abs(sourcePosition.y) <= maxDistance;
            hit = found
                ? new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z), mask = Walkable }
                : new NavMeshHit { position = Vector3.positiveInfinity };
            return found;
        }
    }

    public struct OffMeshLinkData
    {
        public bool valid { get; internal set; }
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }

    public sealed class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
    }

    public sealed class NavMeshAgent : Behaviour, IFrameTick
    {
        private const float LinkReach = 0.5f;
        private Vector3 _destination;
        private bool _hasPath;
        private OffMeshLinkData _link;
        private float _linkDelay;

        public float speed { get; set; } = 3.5f;
        /// <summary>
        /// Unused by this stub: the agent moves at full speed from its first frame, whereas a Unity
        /// agent speeds up at this rate.
        /// </summary>
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float baseOffset { get; set; }
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public Vector3 velocity { get; private set; }

        /// <summary>The ground is everywhere, so an enabled, active agent stands on it.</summary>
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool isOnOffMeshLink { get { return _link.valid; } }
        public OffMeshLinkData currentOffMeshLinkData { get { return _link; } }
        public bool hasPath { get { return _hasPath; } }
        /// <summary>
        /// Always false here. In Unity this is true while a path asked for by SetDestination is
        /// still being worked out, which can take a frame or more.
        /// </summary>
        public bool pathPending { get { return false; } }

        public bool isStopped
        {
            get { return _stopped; }
            set { if (Check("isStopped")) { _stopped = value; if (value) velocity = Vector3.zero; } }
        }
        private bool _stopped;

        public float remainingDistance
        {
            get { return _hasPath ? Vector3.Distance(Flat(transform.position), Flat(_destination)) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!Check("SetDestination")) return false;
            NavMeshHit hit;
            if (!NavMesh.SamplePosition(target, out hit, float.PositiveInfinity, NavMesh.AllAreas)) return false;
            _destination = hit.position;
            _hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            if (!Check("ResetPath")) return;
            _hasPath = false;
            velocity = Vector3.zero;
        }

        /// <summary>
        /// Always succeeds here, with no check of the position. Unity's Warp returns false when the
        /// agent cannot be placed on the navigation mesh at that point.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition + Vector3.up * baseOffset;
            _hasPath = false;
            _link = default(OffMeshLinkData);
            velocity = Vector3.zero;
            return true;
        }

        public void CompleteOffMeshLink()
        {
            if (!_link.valid) return;
            transform.position = _link.endPos + Vector3.up * baseOffset;
            _link = default(OffMeshLinkData);
        }

        void IFrameTick.FrameTick()
        {
            float dt = Time.deltaTime;
            if (_link.valid)
            {
                // A link is crossed by the agent itself only when it traverses links on its own.
                velocity = Vector3.zero;
                if (autoTraverseOffMeshLink && !_stopped && (_linkDelay -= dt) <= 0f) CompleteOffMeshLink();
                return;
            }
            if (!_hasPath || _stopped) { velocity = Vector3.zero; return; }
            var here = transform.position;
            var ground = new Vector3(here.x, here.y - baseOffset, here.z);
            var to = Flat(_destination) - Flat(ground);
            float left = to.magnitude;
            if (left <= Mathf.Max(stoppingDistance, 1e-3f))
            {
                velocity = Vector3.zero;
                if (left <= 1e-3f) _hasPath = false;
                return;
            }
            float step = Mathf.Min(speed * dt, left - stoppingDistance);
            var dir = to / left;
            velocity = dir * speed;
            var next = ground + dir * step;
            transform.position = new Vector3(next.x, _destination.y + baseOffset, next.z);
            // Faces the way of travel at once. A Unity agent turns towards it gradually, at its
            // angular speed.
            transform.rotation = Quaternion.LookRotation(dir);
            EnterLink();
        }

        private void EnterLink()
        {
            var here = Flat(transform.position);
            foreach (var link in Engine.FindAll<OffMeshLink>())
            {
                if (!link.isActiveAndEnabled || link.startTransform == null || link.endTransform == null) continue;
                var a = link.startTransform.position;
                var b = link.endTransform.position;
                if (Vector3.Distance(here, Flat(a)) > LinkReach)
                {
                    if (Vector3.Distance(here, Flat(b)) > LinkReach) continue;
                    var t = a; a = b; b = t;
                }
                // Only a link that brings the agent nearer its destination is taken.
                if (Vector3.Distance(Flat(b), Flat(_destination)) >= Vector3.Distance(here, Flat(_destination))) continue;
                _link = new OffMeshLinkData { valid = true, startPos = a, endPos = b };
                _linkDelay = Vector3.Distance(a, b) / Mathf.Max(speed, 0.01f);
                velocity = Vector3.zero;
                return;
            }
        }

        private bool Check(string what)
        {
            if (isOnNavMesh) return true;
            Debug.LogError("\"" + what + "\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        private static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }
    }
}
