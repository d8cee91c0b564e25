// Plain stand-in for Unity's 2D physics: bodies fall and move by velocity or MovePosition each
// fixed step, colliders answer OverlapPoint exactly, and trigger pairs get Enter/Stay/Exit
// messages. No collision response; effectors do nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public static class Physics2D
    {
        static Dictionary<(int, int), (Collider2D, Collider2D)> contacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        static Physics2D()
        {
            EngineHost.PhysicsHook += Step;
            EngineHost.ResetHook += () => contacts.Clear();
        }

        /// <summary>
        /// Read-only and fixed here. Unity's Physics2D.gravity can be assigned to change gravity
        /// for every body.
        /// </summary>
        public static Vector2 gravity { get; } = new Vector2(0f, -9.81f);

        /// <summary>Touching this type runs the static constructor that hooks the physics step.</summary>
        internal static void Init() { }

        static void Step(float dt)
        {
            foreach (var body in EngineHost.Live<Rigidbody2D>().ToList())
            {
                if (Object.IsAlive(body) && body.gameObject.activeInHierarchy) body.Integrate(dt);
            }
            UpdateTriggers();
        }

        static bool Simulated(Rigidbody2D body) { return body != null && body.simulated; }

        static void UpdateTriggers()
        {
            var cols = EngineHost.Live<Collider2D>().Where(c => c.isActiveAndEnabled).ToList();
            var bodies = cols.Select(c => c.attachedRigidbody).ToList();
            var shapes = cols.Select(c => c.Shape()).ToList();
            var now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    // Layers play no part in pairing. Unity also skips a pair whose layers are set
                    // not to collide in the 2D layer collision matrix.
                    if (!cols[i].isTrigger && !cols[j].isTrigger) continue;
                    if (!Simulated(bodies[i]) && !Simulated(bodies[j])) continue;
                    if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue;
                    if (!Shape2D.Overlap(shapes[i], shapes[j])) continue;
                    now[(cols[i].GetInstanceID(), cols[j].GetInstanceID())] = (cols[i], cols[j]);
                }
            }
            var old = contacts;
            contacts = now;
            foreach (var pair in now)
            {
                Send(pair.Value, old.ContainsKey(pair.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            }
            foreach (var pair in old)
            {
                if (!now.ContainsKey(pair.Key)) Send(pair.Value, "OnTriggerExit2D");
            }
        }

        static void Send((Collider2D a, Collider2D b) pair, string message)
        {
            if (Object.IsAlive(pair.a) && Object.IsAlive(pair.a.gameObject)) EngineHost.Send(pair.a.gameObject, message, pair.b);
            if (Object.IsAlive(pair.b) && Object.IsAlive(pair.b.gameObject)) EngineHost.Send(pair.b.gameObject, message, pair.a);
        }
    }

    /// <summary>A collider in world space: a circle, or a parallelogram from a centre and two half-axes.</summary>
    internal struct Shape2D
    {
        public bool circle;
        public Vector2 c, a, b;
        public float r;

        public static Shape2D Box(Vector2 center, Vector2 halfA, Vector2 halfB)
        {
            return new Shape2D { c = center, a = halfA, b = halfB };
        }

        public static bool Overlap(Shape2D s, Shape2D t)
        {
            if (s.circle && t.circle) return (s.c - t.c).sqrMagnitude <= (s.r + t.r) * (s.r + t.r);
            if (s.circle) return CircleBox(s, t);
            if (t.circle) return CircleBox(t, s);
            foreach (var axis in new[] { Perp(s.a), Perp(s.b), Perp(t.a), Perp(t.b) })
            {
                if (axis.sqrMagnitude < 1e-12f) continue;
                float rs = Mathf.Abs(Vector2.Dot(s.a, axis)) + Mathf.Abs(Vector2.Dot(s.b, axis));
                float rt = Mathf.Abs(Vector2.Dot(t.a, axis)) + Mathf.Abs(Vector2.Dot(t.b, axis));
                if (Mathf.Abs(Vector2.Dot(t.c - s.c, axis)) > rs + rt) return false;
            }
            return true;
        }

        static Vector2 Perp(Vector2 v) { return new Vector2(-v.y, v.x); }

        /// <summary>Closest point of the box to the circle centre, clamped along each half-axis.</summary>
        static bool CircleBox(Shape2D circle, Shape2D box)
        {
            var d = circle.c - box.c;
            var closest = box.c;
            foreach (var half in new[] { box.a, box.b })
            {
                float len = half.magnitude;
                if (len < 1e-6f) continue;
                var u = half / len;
                closest += u * Mathf.Clamp(Vector2.Dot(d, u), -len, len);
            }
            return (circle.c - closest).sqrMagnitude <= circle.r * circle.r;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType;
        [SerializeField] bool m_Simulated = true;
        [SerializeField] float m_GravityScale = 1f;
        Vector2 m_Velocity;
        float m_AngularVelocity;
        Vector2? pendingMove;

        static Rigidbody2D() { Physics2D.Init(); }

        public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector2 target) { pendingMove = target; }

        /// <summary>One fixed step: gravity for dynamic bodies, then the move.</summary>
        internal void Integrate(float dt)
        {
            if (!m_Simulated || m_BodyType == RigidbodyType2D.Static) return;
            if (m_BodyType == RigidbodyType2D.Dynamic)
            {
                m_Velocity += Physics2D.gravity * (m_GravityScale * dt);
            }
            var p = transform.position;
            var next = pendingMove ?? new Vector2(p.x, p.y) + m_Velocity * dt;
            pendingMove = null;
            transform.position = new Vector3(next.x, next.y, p.z);
            if (m_AngularVelocity != 0f)
                transform.rotation = Quaternion.AngleAxis(m_AngularVelocity * dt, Vector3.forward) * transform.rotation;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        static Collider2D() { Physics2D.Init(); }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        /// <summary>The body on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        public bool OverlapPoint(Vector2 point) { return Contains(point); }

        internal abstract Shape2D Shape();

        internal abstract bool Contains(Vector2 worldPoint);

        /// <summary>A world point in the collider's local space, offset removed.</summary>
        internal Vector2 ToLocal(Vector2 point)
        {
            var t = transform;
            var local = t.InverseTransformPoint(new Vector3(point.x, point.y, t.position.z));
            return new Vector2(local.x, local.y) - m_Offset;
        }

        internal Vector2 WorldCenter { get { return transform.TransformPoint(m_Offset); } }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        /// <summary>The radius scales with the larger of the x and y lossy scale.</summary>
        float WorldRadius
        {
            get { var s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }

        internal override Shape2D Shape() { return new Shape2D { circle = true, c = WorldCenter, r = WorldRadius }; }

        internal override bool Contains(Vector2 point) { return (point - WorldCenter).sqrMagnitude <= WorldRadius * WorldRadius; }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = new Vector2[0];

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        /// <summary>For pairs the polygon counts as its world bounds.</summary>
        internal override Shape2D Shape()
        {
            // Trigger pairs use the axis-aligned world box around the transformed points. A
            // trigger can therefore fire here where Unity, which tests the polygon's real outline,
            // reports no contact. OverlapPoint still uses the exact outline.
            var pts = m_Points.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToList();
            if (pts.Count == 0) return Shape2D.Box(WorldCenter, Vector2.zero, Vector2.zero);
            var min = pts.Aggregate(Vector2.Min);
            var max = pts.Aggregate(Vector2.Max);
            return Shape2D.Box((min + max) * 0.5f, new Vector2((max.x - min.x) * 0.5f, 0f), new Vector2(0f, (max.y - min.y) * 0.5f));
        }

        /// <summary>Even-odd rule.</summary>
        internal override bool Contains(Vector2 point)
        {
            var p = ToLocal(point);
            bool inside = false;
            for (int i = 0, j = m_Points.Length - 1; i < m_Points.Length; j = i++)
            {
                var a = m_Points[i];
                var b = m_Points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>Applies no forces.</summary>
    public sealed class PointEffector2D : Behaviour
    {
    }
}
