// Stand-in for UnityEngine's physics: colliders' world bounds, Physics.Raycast against them, Rigidbody integrated in the fixed step, trigger messages, layer names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public partial class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        /// <summary>A trigger collider tells of the colliders under a rigidbody that overlap it (Physics.Triggers).</summary>
        [SerializeField] internal bool m_IsTrigger;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>World-space axis-aligned bounds of the collider's shape.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return Physics.WorldBox(transform, center, size); } }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The capsule's axis: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                float d = 2 * radius, h = Math.Max(height, d);
                var size = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
                return Physics.WorldBox(transform, center, size);
            }
        }
    }

    public partial class Rigidbody : Component
    {
        [NonSerialized] Vector3 pendingForce, pendingVelocity;
        public Vector3 velocity { get; set; }
        public float drag, angularDrag;
        public Vector3 angularVelocity { get; set; }
        [SerializeField] float mass = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: pendingForce += force / m; break;
                case ForceMode.Acceleration: pendingForce += force; break;
                case ForceMode.Impulse: pendingVelocity += force / m; break;
                default: pendingVelocity += force; break;
            }
        }

        /// <summary>One fixed step: forces and gravity change the velocity, which moves the body (frozen axes stay).</summary>
        internal static void Step(IEnumerable<Rigidbody> bodies, float dt)
        {
            foreach (var rb in bodies)
            {
                if (rb.isKinematic) { rb.pendingForce = rb.pendingVelocity = Vector3.zero; continue; }
                Vector3 v = rb.velocity + rb.pendingVelocity + rb.pendingForce * dt;
                if (rb.useGravity) v += Physics.gravity * dt;
                v *= Mathf.Clamp01(1f - rb.drag * dt);
                rb.angularVelocity *= Mathf.Clamp01(1f - rb.angularDrag * dt);
                var c = rb.constraints;
                if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                rb.velocity = v;
                rb.pendingForce = rb.pendingVelocity = Vector3.zero;
                // The body moves by its velocity with no collision response, so bodies pass
                // through colliders here, unlike Unity, where non-kinematic rigidbodies are
                // stopped by other colliders.
                rb.transform.position += v * dt;
                Vector3 w = rb.angularVelocity;
                // Rotation stops only when all three rotation axes are frozen, and a single frozen
                // rotation axis is ignored here, unlike Unity, which locks each frozen axis on its
                // own.
                if ((c & RigidbodyConstraints.FreezeRotation) != RigidbodyConstraints.FreezeRotation && w.magnitude > 0f)
                    rb.transform.rotation = Rot.AngleAxis(w.magnitude * dt * 180f / (float)Math.PI, w / w.magnitude) * rb.transform.rotation;
            }
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>
        /// Gravity is a fixed read-only value here, while Unity's Physics.gravity is a public
        /// property that scripts can set.
        /// </summary>
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>Slab test: where the ray enters the box (t = 0 when it starts inside) and the face normal there.</summary>
        static bool Enter(Bounds b, Ray r, out float t, out Vector3 normal)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? r.origin.x : i == 1 ? r.origin.y : r.origin.z;
                float d = i == 0 ? r.direction.x : i == 1 ? r.direction.y : r.direction.z;
                float lo = i == 0 ? mn.x : i == 1 ? mn.y : mn.z, hi = i == 0 ? mx.x : i == 1 ? mx.y : mx.z;
                if (Math.Abs(d) < 1e-9f) { if (o < lo || o > hi) { t = 0f; return false; } continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = Vector3.zero;
                    float s = d > 0 ? -1f : 1f;
                    if (i == 0) normal.x = s; else if (i == 1) normal.y = s; else normal.z = s;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) { t = 0f; return false; }
            }
            t = tmin;
            return true;
        }

        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// After a fixed step's FixedUpdate: an enabled trigger collider and an enabled collider under a rigidbody whose
        /// world bounds overlap send OnTriggerEnter (newly), OnTriggerStay (still) or OnTriggerExit (apart now) to both
        /// objects, each told the other's collider. A pair whose collider was disabled, deactivated or destroyed ends
        /// with no message, as in Unity.
        /// </summary>
        internal static void Triggers()
        {
            var triggers = EngineLoop.Components<Collider>().Where(c => c.enabled && c.m_IsTrigger).ToArray();
            var moving = EngineLoop.Components<Rigidbody>().SelectMany(rb => rb.GetComponentsInChildren<Collider>()).Where(c => c.enabled).Distinct().ToArray();
            var now = new HashSet<(Collider, Collider)>();
            // Overlap is judged by the axis-aligned world bounds of the two colliders, not by
            // their real shapes as in Unity, so a rotated box or a capsule can report trigger
            // contact where Unity would not.
            foreach (var t in triggers)
                foreach (var c in moving)
                    if (c != t && !now.Contains((c, t)) && t.bounds.Intersects(c.bounds)) now.Add((t, c));
            var live = new HashSet<Collider>(triggers.Concat(moving));
            foreach (var p in touching.ToArray())
                if (!now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)) Send(p, "OnTriggerExit");
            foreach (var p in now) Send(p, touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send((Collider, Collider) pair, string message)
        {
            pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
            pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>World axis-aligned bounds of a local box (center, size) under a transform.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z)));
            return b;
        }
    }

    public partial struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, not from the project's layer settings as in
        /// Unity; a name that is not in the table gives -1, as Unity's NameToLayer does for an
        /// unknown layer.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "TouchInput", "Map", "Nana" };
        public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(names, layerName); }
    }
}
