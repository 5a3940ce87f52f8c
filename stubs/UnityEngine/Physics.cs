// Stand-in for Unity's physics, kept plain: rigidbodies move by their velocity, box colliders are
// axis-aligned boxes, and overlaps send trigger and collision messages (no collision response).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// PhysicsStep.Step(dt) moves each live, non-kinematic Rigidbody by velocity * dt, then boxes
    /// every enabled live collider and stores each overlapping pair once, keyed by the smaller
    /// collider id and then the larger; comparing that set with the last step's gives enter, stay
    /// or exit, and a pair whose trigger flag changed gets exit, then enter.
    /// </summary>
    public class Rigidbody : Component
    {
        /// <summary>
        /// Only code changes it here, never gravity or a contact, unlike Unity, which applies
        /// gravity by default.
        /// </summary>
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual void Bounds(out Vector3 min, out Vector3 max) { min = max = transform.position; }

        // The Rigidbody on this object or the nearest ancestor.
        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.par)
                {
                    Rigidbody r = t.go.GetComponent<Rigidbody>();
                    if (!(r is null)) return r;
                }
                return null;
            }
        }
    }

    // Axis-aligned in world space: rotation moves the centre but does not turn the box.
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.position, s = transform.lossyScale;
            var e = new Vector3(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y), System.Math.Abs(size.z * s.z)) / 2f;
            min = c - e;
            max = c + e;
        }
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; private set; }
    }

    internal static class PhysicsStep
    {
        class Contact { public Collider a, b; public Rigidbody ra, rb; public bool trigger; }
        struct Box { public Collider c; public Rigidbody r; public Vector3 lo, hi; }

        static Dictionary<long, Contact> touching = new Dictionary<long, Contact>();
        static readonly string[] Trig = { "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit" };
        static readonly string[] Coll = { "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit" };

        internal static void Clear() { touching.Clear(); }

        internal static void Step(float dt)
        {
            foreach (Rigidbody r in Engine.rigidbodies.ToArray())
                if (!r.destroyed && !r.isKinematic && r.go.Live) r.transform.position += r.velocity * dt;

            var live = new List<Box>();
            foreach (Collider c in Engine.colliders)
            {
                if (c.destroyed || !c.enabled || !c.go.Live) continue;
                var b = new Box { c = c, r = c.Body };
                c.Bounds(out b.lo, out b.hi);
                live.Add(b);
            }

            // Only pairs with a rigidbody on at least one side (two solids: a non-kinematic one).
            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                Box A = live[i];
                if (A.r is null) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Box B = live[j];
                    if (j == i || (!(B.r is null) && j < i) || ReferenceEquals(A.r, B.r)) continue;
                    bool trigger = A.c.isTrigger || B.c.isTrigger;
                    if (!trigger && A.r.isKinematic && (B.r is null || B.r.isKinematic)) continue;
                    if (A.lo.x >= B.hi.x || B.lo.x >= A.hi.x || A.lo.y >= B.hi.y || B.lo.y >= A.hi.y || A.lo.z >= B.hi.z || B.lo.z >= A.hi.z) continue;
                    Box x = A.c.id < B.c.id ? A : B, y = A.c.id < B.c.id ? B : A;
                    now[((long)x.c.id << 32) | (uint)y.c.id] = new Contact { a = x.c, b = y.c, ra = x.r, rb = y.r, trigger = trigger };
                }
            }

            Dictionary<long, Contact> before = touching;
            touching = now;
            foreach (var kv in now)
            {
                Contact old;
                bool stay = before.TryGetValue(kv.Key, out old) && old.trigger == kv.Value.trigger;
                if (old != null && !stay) Fire(old, 2);
                Fire(kv.Value, stay ? 1 : 0);
            }
            foreach (var kv in before) if (!now.ContainsKey(kv.Key)) Fire(kv.Value, 2);
        }

        // phase: 0 enter, 1 stay, 2 exit.
        static void Fire(Contact k, int phase)
        {
            if (k.trigger)
            {
                To(k.a.go, Trig[phase], k.b);
                To(k.b.go, Trig[phase], k.a);
            }
            else
            {
                To(k.ra is null ? k.a.go : k.ra.go, Coll[phase], new Collision(k.b));
                To(k.rb is null ? k.b.go : k.rb.go, Coll[phase], new Collision(k.a));
            }
        }

        static void To(GameObject g, string message, object arg) { if (g.Live) Engine.Send(g, message, arg, true); }
    }
}
