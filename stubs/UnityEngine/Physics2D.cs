// Stand-in for Unity's 2D physics: layers, the layer collision matrix, queries, and one collision pass per FixedUpdate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The project's layers (user layers start at 8, as in Unity).
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Level", "Characters", "CurrentCharacter", "Projectiles", "ProjectileDestroy", "Detached" };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };
        /// <summary>
        /// The name is looked up in the fixed table above. Unity reads the layer names set in the
        /// project's Tag Manager instead, so a layer named only there gives -1 here.
        /// </summary>
        public static int NameToLayer(string name) => Array.IndexOf(Names, name) is var i && i >= 0 && name != "" ? i : -1;
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }

    /// <summary>Bounciness and friction of a surface; an asset that data may refer to ("@path").</summary>
    // A ScriptableObject here (a plain Object in Unity) so that a prefab field that the data leaves unset stays null,
    // as in Unity, instead of getting a blank placeholder.
    public class PhysicsMaterial2D : ScriptableObject
    {
        [SerializeField] float m_Friction = 0.4f;
        [SerializeField] float m_Bounciness;
        public PhysicsMaterial2D() { _native = true; }
        public PhysicsMaterial2D(string name) : this() { this.name = name; }
        public float friction { get => m_Friction; set => m_Friction = value; }
        public float bounciness { get => m_Bounciness; set => m_Bounciness = value; }
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point, Vector2 normal) { this.point = point; this.normal = normal; }
        public Vector2 point { get; }
        /// <summary>Points from the other collider towards the receiver's own collider.</summary>
        public Vector2 normal { get; }
    }

    /// <summary>A contact as its receiver sees it: collider/gameObject are the other side, otherCollider is the receiver's own.</summary>
    public class Collision2D
    {
        internal ContactPoint2D[] _contacts = new ContactPoint2D[0];
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        /// <summary>The other side's velocity minus the receiver's, from before the impact.</summary>
        public Vector2 relativeVelocity { get; internal set; }
        /// <summary>The other side's Rigidbody2D object if it has one, else its collider's object (as in Unity).</summary>
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public ContactPoint2D[] contacts => (ContactPoint2D[])_contacts.Clone();
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, _contacts.Length);
            Array.Copy(_contacts, contacts, n);
            return n;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        /// <summary>The hit collider's Rigidbody2D transform if it has one, else the collider's.</summary>
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    /// <summary>
    /// The world: dynamic bodies integrate gravity, forces and velocity; their colliders are swept against the other
    /// colliders (sub-steps plus a bisection to the time of impact, so fast bodies do not tunnel), pushed out of
    /// overlaps, and bounced by impulses at the contact points with the materials' bounciness and friction. Hinge joints
    /// match the anchor velocities and then pull the anchors together. Enter/Exit messages go out after the step, to the
    /// collider's object and its Rigidbody2D's object.
    /// </summary>
    public static partial class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);

        const float Skin = 0.01f;             // colliders closer than this stay in contact
        const float MaxMove = 0.1f;           // longest move of a body in one sub-step
        const float MaxTurn = 0.25f;          // largest turn (radians) of a body in one sub-step
        const float VelocityThreshold = 1f;   // slower impacts do not bounce (Unity's default)
        const int MaxSubSteps = 16;

        static readonly List<Collider2D> _colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        static readonly List<Joint2D> _joints = new List<Joint2D>();
        static readonly int[] _layerCollisions = DefaultLayerCollisions();
        static Dictionary<long, Pair> _touching = new Dictionary<long, Pair>();
        internal static int _bodiesVersion;

        // ---- layer collision matrix ----
        /// <summary>
        /// All layers collide, except as the game relies on: Projectiles do not collide with CurrentCharacter (the thrower)
        /// nor with each other (sub-projectiles spawn at one point), and Detached parts collide only with Level and Default.
        /// </summary>
        static int[] DefaultLayerCollisions()
        {
            var m = new int[32];
            for (int i = 0; i < 32; i++) m[i] = -1;
            void Ignore(string a, string b) { int x = LayerMask.NameToLayer(a), y = LayerMask.NameToLayer(b); m[x] &= ~(1 << y); m[y] &= ~(1 << x); }
            Ignore("Projectiles", "CurrentCharacter");
            Ignore("Projectiles", "Projectiles");
            int detached = LayerMask.NameToLayer("Detached");
            for (int i = 0; i < 32; i++)
                if (i != LayerMask.NameToLayer("Level") && i != LayerMask.NameToLayer("Default")) { m[detached] &= ~(1 << i); m[i] &= ~(1 << detached); }
            return m;
        }

        static bool LayersCollide(int a, int b) => a < 0 || a > 31 || b < 0 || b > 31 || (_layerCollisions[a] & (1 << b)) != 0;

        /// <summary>Back to a fresh world (for Engine.Reset): no colliders, bodies, joints or contacts, default gravity and layer matrix.</summary>
        internal static void Reset()
        {
            _colliders.Clear(); _bodies.Clear(); _joints.Clear(); _touching.Clear();
            gravity = new Vector2(0, -9.81f);
            Array.Copy(DefaultLayerCollisions(), _layerCollisions, 32);
            _bodiesVersion++;
        }

        // ---- registry (colliders and joints register while enabled, bodies when their object wakes) ----
        internal static void AddCollider(Collider2D c) { if (!c._registered) { c._registered = true; _colliders.Add(c); } }
        internal static void RemoveCollider(Collider2D c) { if (c._registered) { c._registered = false; _colliders.Remove(c); } }
        internal static void AddJoint(Joint2D j) { if (!j._registered) { j._registered = true; _joints.Add(j); } }
        internal static void RemoveJoint(Joint2D j) { if (j._registered) { j._registered = false; _joints.Remove(j); } }
        internal static void AddBody(Rigidbody2D b) { if (!_bodies.Contains(b)) _bodies.Add(b); _bodiesVersion++; }
        internal static void BodiesChanged() => _bodiesVersion++;

        /// <summary>Registered colliders (enabled, on active objects) in the given layers whose body, if any, is simulated.</summary>
        static IEnumerable<Collider2D> LiveColliders(int layerMask = -1)
        {
            for (int i = 0; i < _colliders.Count; i++)
            {
                var c = _colliders[i];
                if (c._destroyed || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var b = c.attachedRigidbody;
                if (b is not null && !b.simulated) continue;
                yield return c;
            }
        }

        // ---- queries ----
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1) =>
            OverlapCircleAll(point, radius, layerMask, true).FirstOrDefault();
        /// <summary>
        /// This overload and OverlapCircle default to a layerMask of -1, which takes in every
        /// layer, Ignore Raycast included. Unity's default for both is
        /// Physics2D.DefaultRaycastLayers, which leaves that layer out.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            OverlapCircleAll(point, radius, layerMask, false);

        static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask, bool first)
        {
            var circle = Shape.Circle(point, radius);
            var found = new List<Collider2D>();
            foreach (var c in LiveColliders(layerMask))
            {
                if (!Geometry.Overlap(circle, c.WorldShape())) continue;
                found.Add(c);
                if (first) break;
            }
            return found.ToArray();
        }

        /// <summary>The nearest hit along the ray. A ray that starts inside a collider hits it at distance 0; a zero direction finds only those.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            // The default layerMask of -1 lets this ray hit colliders on the Ignore Raycast layer.
            // Unity's Raycast defaults to Physics2D.DefaultRaycastLayers, which skips that layer.
            var dir = direction.normalized;
            var hit = new RaycastHit2D();
            float best = float.PositiveInfinity;
            foreach (var c in LiveColliders(layerMask))
            {
                if (!Geometry.Raycast(c.WorldShape(), origin, dir, Math.Max(0, distance), out var t, out var n) || t >= best) continue;
                best = t;
                hit = new RaycastHit2D { collider = c, point = origin + dir * t, normal = n, distance = t };
            }
            return hit;
        }

        /// <summary>Centre of mass (world) and moment of inertia of a body, from its colliders' areas.</summary>
        internal static void MassProperties(Rigidbody2D body, out Vector2 com, out float inertia)
        {
            var shapes = LiveColliders().Where(c => c.attachedRigidbody == body).Select(c => c.WorldShape());
            Geometry.MassOf(shapes, body.mass, body.transform.position, out com, out inertia);
        }

        // ---- the step ----
        sealed class Sim
        {
            public Rigidbody2D Rb;
            public Vector2 C, C0, V, OriginLocal;
            public float Th, W, InvM, InvI, Z;      // Th: radians turned since the step began
            public Quaternion Rot0;
            public readonly List<Part> Parts = new List<Part>();
            public bool Stopped;
            public int Stamp;
            public Shape At(Shape local, Vector2 c, float th) => local.Moved(c, (float)Math.Cos(th), (float)Math.Sin(th));
        }

        sealed class Part
        {
            public Collider2D Col;
            public Rigidbody2D Body;
            public Sim Sim;
            public int Layer;
            public bool Trigger;
            public float Friction, Bounce;
            public Shape World, Local;
            Shape _now; int _nowStamp = -1;
            public Shape Now
            {
                get
                {
                    if (Sim == null) return World;
                    if (_nowStamp != Sim.Stamp) { _now = Sim.At(Local, Sim.C, Sim.Th); _nowStamp = Sim.Stamp; }
                    return _now;
                }
            }
            public Vector2 Velocity => Sim != null ? Sim.V : Vector2.zero;
        }

        sealed class JointSim
        {
            public Sim A, B;
            public Vector2 La, Lb;          // anchor relative to the sim's centre at the step's start, or a fixed world point
            public HingeJoint2D Hinge;
            public float Diff0;             // degrees: A's angle - B's angle when the step began
        }

        sealed class Contact { public Part A, B; public Vector2 Point, Normal, VelA, VelB; }   // Normal points towards A

        sealed class Pair { public Part A, B; public bool Trigger; public Contact Contact; }

        sealed class Step
        {
            public readonly List<Part> Parts = new List<Part>();
            public readonly List<Sim> Sims = new List<Sim>();
            public readonly List<JointSim> Joints = new List<JointSim>();
            public readonly HashSet<long> Joined = new HashSet<long>();
            public readonly Dictionary<long, Contact> Contacts = new Dictionary<long, Contact>();
        }

        static long Key(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) (x, y) = (y, x);
            return ((long)x << 32) | (uint)y;
        }

        internal static void Simulate(float dt)
        {
            _bodiesVersion++;
            _bodies.RemoveAll(b => b._destroyed);
            _colliders.RemoveAll(c => c._destroyed);
            _joints.RemoveAll(j => j._destroyed);
            var st = Build(dt);

            int n = 1;
            foreach (var s in st.Sims)
                n = Math.Max(n, (int)Math.Ceiling(Math.Max(s.V.magnitude * dt / MaxMove, Math.Abs(s.W) * dt / MaxTurn)));
            n = Math.Min(n, MaxSubSteps);
            float h = dt / n;
            for (int i = 0; i < n; i++)
            {
                foreach (var s in st.Sims) if (!s.Stopped) s.V += gravity * s.Rb.gravityScale * h;
                JointVelocities(st);
                foreach (var s in st.Sims) if (!s.Stopped) Advance(s, h, st);
                JointPositions(st);
            }

            foreach (var s in st.Sims.OrderBy(s => Depth(s.Rb.transform)))
            {
                if (s.Rb._destroyed) continue;
                s.Rb._velocity = s.V;
                s.Rb._angularVelocity = s.W * Mathf.Rad2Deg;
                if (s.Th == 0 && s.C.Equals(s.C0)) continue;
                var o = s.C + Rotate(s.OriginLocal, s.Th);
                var t = s.Rb.transform;
                t.position = new Vector3(o.x, o.y, s.Z);
                t.rotation = Quaternion.AngleAxis(s.Th * Mathf.Rad2Deg, Vector3.forward) * s.Rot0;
            }
            SendMessages(st);
        }

        static int Depth(Transform t) { int d = 0; for (; t != null; t = t._parent) d++; return d; }
        static Vector2 Rotate(Vector2 v, float th) { float c = (float)Math.Cos(th), s = (float)Math.Sin(th); return new Vector2(c * v.x - s * v.y, s * v.x + c * v.y); }
        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static Vector2 Cross(float w, Vector2 r) => new Vector2(-w * r.y, w * r.x);

        static Step Build(float dt)
        {
            var st = new Step();
            var sims = new Dictionary<Rigidbody2D, Sim>();
            foreach (var b in _bodies)
            {
                if (!b.InWorld || !b.IsDynamic) continue;
                var s = new Sim { Rb = b };
                sims[b] = s;
                st.Sims.Add(s);
            }
            foreach (var c in LiveColliders())
            {
                var shape = c.WorldShape();
                if (!shape.IsCircle && shape.Loops.Length == 0) continue;
                var body = c.attachedRigidbody;
                var mat = c.sharedMaterial ?? body?.sharedMaterial;
                var p = new Part
                {
                    Col = c, Body = body, Layer = c.gameObject.layer, Trigger = c.isTrigger, World = shape,
                    Friction = mat != null ? mat.friction : 0.4f, Bounce = mat != null ? mat.bounciness : 0,
                };
                if (body != null && sims.TryGetValue(body, out var s)) { p.Sim = s; s.Parts.Add(p); }
                st.Parts.Add(p);
            }
            foreach (var s in st.Sims)
            {
                var b = s.Rb;
                var origin = (Vector2)b.transform.position;
                Geometry.MassOf(s.Parts.Select(p => p.World), b.mass, origin, out var com, out var inertia);
                s.C = s.C0 = com;
                s.OriginLocal = origin - com;
                foreach (var p in s.Parts) p.Local = p.World.Moved(-com, 1, 0);
                s.InvM = 1 / b.mass;
                s.InvI = 1 / inertia;
                s.Z = b.transform.position.z;
                s.Rot0 = b.transform.rotation;
                s.V = (b._velocity + b._force * s.InvM * dt) / (1 + dt * b.drag);
                s.W = (b._angularVelocity * Mathf.Deg2Rad + b._torque * s.InvI * dt) / (1 + dt * b.angularDrag);
                b._force = Vector2.zero;
                b._torque = 0;
            }
            foreach (var j in _joints)
            {
                if (j._destroyed || !j.isActiveAndEnabled) continue;
                var a = j.GetComponent<Rigidbody2D>();
                var cb = j.connectedBody;
                if (a == null || !a.InWorld || j.HasConnection && (cb == null || !cb.InWorld)) continue;
                if (!j.enableCollision && cb != null) st.Joined.Add(Key(a, cb));
                if (!(j is HingeJoint2D hinge)) continue;
                sims.TryGetValue(a, out var sa);
                Sim sb = null;
                if (cb != null) sims.TryGetValue(cb, out sb);
                if (sa == null && sb == null) continue;
                var wa = Affine2D.Of(j.transform).Apply(hinge.anchor);
                float angA = a.transform.eulerAngles.z, angB = cb != null ? cb.transform.eulerAngles.z : 0;
                if (!hinge._configured || !ReferenceEquals(hinge._configuredFor, cb))
                {
                    if (hinge.autoConfigureConnectedAnchor) hinge.SetConnectedAnchor(cb != null ? Affine2D.Of(cb.transform).Inverse(wa) : wa);
                    hinge._referenceAngle = Mathf.DeltaAngle(angB, angA);
                    hinge._configured = true;
                    hinge._configuredFor = cb;
                }
                var wb = cb != null ? Affine2D.Of(cb.transform).Apply(hinge.connectedAnchor) : hinge.connectedAnchor;
                st.Joints.Add(new JointSim
                {
                    A = sa, B = sb, Hinge = hinge, Diff0 = Mathf.DeltaAngle(angB, angA),
                    La = sa != null ? wa - sa.C : wa, Lb = sb != null ? wb - sb.C : wb,
                });
            }
            return st;
        }

        static bool SolidPair(Part d, Part o, Step st) =>
            !d.Trigger && !o.Trigger && d.Col != o.Col && (d.Sim == null || d.Sim != o.Sim) && !(d.Body != null && d.Body == o.Body)
            && LayersCollide(d.Layer, o.Layer) && !(d.Body != null && o.Body != null && st.Joined.Contains(Key(d.Body, o.Body)));

        /// <summary>Moves one dynamic body through a sub-step: out of fixed colliders it overlaps, then swept to its first impact.</summary>
        static void Advance(Sim s, float h, Step st)
        {
            var ghosts = new HashSet<Part>();   // overlapping at the start and not separable now: passed through this sub-step
            for (int pass = 0; pass < 3; pass++)
            {
                bool moved = false;
                foreach (var d in s.Parts)
                {
                    if (d.Trigger) continue;
                    foreach (var o in st.Parts)
                    {
                        if (ghosts.Contains(o) || !SolidPair(d, o, st) || !Geometry.Overlap(d.Now, o.Now)) continue;
                        if (o.Sim != null || pass == 2) { ghosts.Add(o); continue; }
                        var manifold = Geometry.Manifold(d.Now, o.Now);
                        Geometry.Penetration(d.Now, o.Now, out var n, out var depth, out _);
                        Record(st, d, o, manifold);
                        s.C += n * (depth + 1e-4f);
                        s.Stamp++;
                        Respond(s, d, o, manifold);
                        moved = true;
                        break;
                    }
                    if (moved) break;
                }
                if (!moved) break;
            }

            float left = 1;
            for (int iter = 0; iter < 4 && left > 1e-4f && !s.Stopped; iter++)
            {
                Vector2 c0 = s.C, c1 = s.C + s.V * (h * left);
                float th0 = s.Th, th1 = s.Th + s.W * (h * left);
                float reach = 0;
                foreach (var d in s.Parts) reach = Math.Max(reach, Geometry.Reach(d.Now, c0));
                Vector2 lo = Vector2.Min(c0, c1) - Vector2.one * reach, hi = Vector2.Max(c0, c1) + Vector2.one * reach;
                var cands = new List<Part>();
                foreach (var o in st.Parts)
                {
                    if (o.Sim == s || o.Trigger || ghosts.Contains(o)) continue;
                    var os = o.Now;
                    if (os.Min.x > hi.x || os.Max.x < lo.x || os.Min.y > hi.y || os.Max.y < lo.y) continue;
                    if (s.Parts.Any(d => SolidPair(d, o, st))) cands.Add(o);
                }

                (Part d, Part o) HitAt(float t)
                {
                    var c = c0 + (c1 - c0) * t;
                    float th = th0 + (th1 - th0) * t;
                    foreach (var d in s.Parts)
                    {
                        if (d.Trigger) continue;
                        var ds = s.At(d.Local, c, th);
                        foreach (var o in cands)
                            if (SolidPair(d, o, st) && (Geometry.Overlap(ds, o.Now) || Geometry.PathCrosses(c0, c, o.Now))) return (d, o);
                    }
                    return (null, null);
                }

                var hit = cands.Count == 0 ? (null, null) : HitAt(1);
                if (hit.d == null) { s.C = c1; s.Th = th1; s.Stamp++; break; }
                float tLo = 0, tHi = 1;
                for (int k = 0; k < 12; k++)
                {
                    float mid = (tLo + tHi) / 2;
                    var m = HitAt(mid);
                    if (m.d != null) { tHi = mid; hit = m; } else tLo = mid;
                }
                var (dp, op) = hit;
                // The contact points are where the shapes just overlap (at tHi); the body stays where they do not (tLo).
                var dHi = s.At(dp.Local, c0 + (c1 - c0) * tHi, th0 + (th1 - th0) * tHi);
                var contacts = Geometry.Overlap(dHi, op.Now) ? Geometry.Manifold(dHi, op.Now) : null;
                s.C = c0 + (c1 - c0) * tLo;
                s.Th = th0 + (th1 - th0) * tLo;
                s.Stamp++;
                if (contacts == null)
                {
                    Geometry.Distance(dp.Now, op.Now, float.PositiveInfinity, out var pa, out var pb, out var normal);
                    contacts = new List<(Vector2, Vector2)> { ((pa + pb) / 2, normal) };
                }
                bool fresh = !_touching.ContainsKey(Key(dp.Col, op.Col));
                Record(st, dp, op, contacts);
                Respond(s, dp, op, contacts);
                if (fresh) s.Stopped = true;   // a new impact ends the body's step at the impact point
                left *= 1 - tLo;
            }
        }

        static void Record(Step st, Part d, Part o, List<(Vector2 point, Vector2 normal)> contacts)
        {
            var key = Key(d.Col, o.Col);
            if (st.Contacts.ContainsKey(key)) return;
            Vector2 point = Vector2.zero, normal = Vector2.zero;
            foreach (var c in contacts) { point += c.point; normal += c.normal; }
            point /= contacts.Count;
            normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : contacts[0].normal;
            st.Contacts[key] = new Contact { A = d, B = o, Point = point, Normal = normal, VelA = d.Velocity, VelB = o.Velocity };
        }

        /// <summary>Impulses at the contact points (normals towards d): bounce along the normal, friction along the surface.</summary>
        static void Respond(Sim s, Part d, Part o, List<(Vector2 point, Vector2 normal)> contacts)
        {
            float bounce = Math.Max(d.Bounce, o.Bounce), mu = (float)Math.Sqrt(d.Friction * o.Friction);
            for (int it = 0; it < 8; it++)
                foreach (var (point, n) in contacts)
                    Respond(s, o.Sim, point, n, bounce, mu);
        }

        static void Respond(Sim s, Sim s2, Vector2 point, Vector2 n, float bounce, float mu)
        {
            Vector2 ra = point - s.C, rb = s2 != null ? point - s2.C : Vector2.zero;
            Vector2 Rel() => s.V + Cross(s.W, ra) - (s2 != null ? s2.V + Cross(s2.W, rb) : Vector2.zero);
            var rel = Rel();
            float vn = Vector2.Dot(rel, n);
            if (vn >= 0) return;
            float e = -vn > VelocityThreshold ? bounce : 0;
            float K(Vector2 dir) => s.InvM + s.InvI * Cross(ra, dir) * Cross(ra, dir) + (s2 != null ? s2.InvM + s2.InvI * Cross(rb, dir) * Cross(rb, dir) : 0);
            float jn = -(1 + e) * vn / K(n);
            Apply(s, s2, ra, rb, n * jn);
            rel = Rel();
            var tangent = rel - n * Vector2.Dot(rel, n);
            float vt = tangent.magnitude;
            if (vt < 1e-6f) return;
            tangent /= vt;
            float jt = Math.Min(vt / K(tangent), mu * jn);
            Apply(s, s2, ra, rb, -tangent * jt);
        }

        static void Apply(Sim a, Sim b, Vector2 ra, Vector2 rb, Vector2 impulse)
        {
            a.V += impulse * a.InvM;
            a.W += a.InvI * Cross(ra, impulse);
            if (b == null) return;
            b.V -= impulse * b.InvM;
            b.W -= b.InvI * Cross(rb, impulse);
            b.Stamp++;
        }

        /// <summary>Hinge impulses: the anchor points of the two bodies get the same velocity, and the angle stops at its limits.</summary>
        static void JointVelocities(Step st)
        {
            for (int it = 0; it < 4; it++)
                foreach (var j in st.Joints)
                {
                    Sim a = j.A, b = j.B;
                    Anchors(j, out _, out _, out var ra, out var rb);
                    float ma = a?.InvM ?? 0, mb = b?.InvM ?? 0, ia = a?.InvI ?? 0, ib = b?.InvI ?? 0;
                    var rel = (b != null ? b.V + Cross(b.W, rb) : Vector2.zero) - (a != null ? a.V + Cross(a.W, ra) : Vector2.zero);
                    float k11 = ma + mb + ia * ra.y * ra.y + ib * rb.y * rb.y;
                    float k12 = -ia * ra.x * ra.y - ib * rb.x * rb.y;
                    float k22 = ma + mb + ia * ra.x * ra.x + ib * rb.x * rb.x;
                    float det = k11 * k22 - k12 * k12;
                    if (Math.Abs(det) > 1e-12f)
                    {
                        var impulse = new Vector2(-(k22 * rel.x - k12 * rel.y) / det, -(k11 * rel.y - k12 * rel.x) / det);
                        if (a != null) { a.V -= impulse * ma; a.W -= ia * Cross(ra, impulse); }
                        if (b != null) { b.V += impulse * mb; b.W += ib * Cross(rb, impulse); }
                    }
                    if (!j.Hinge.useLimits || ia + ib <= 0) continue;
                    float angle = Angle(j), turn = (a?.W ?? 0) - (b?.W ?? 0);
                    var lim = j.Hinge.limits;
                    if (angle <= lim.min && turn < 0 || angle >= lim.max && turn > 0)
                    {
                        float fix = -turn / (ia + ib);
                        if (a != null) a.W += fix * ia;
                        if (b != null) b.W -= fix * ib;
                    }
                }
        }

        /// <summary>Hinges pull the anchor points of their bodies together and put the angle back in limits (positions only).</summary>
        static void JointPositions(Step st)
        {
            for (int it = 0; it < 4; it++)
                foreach (var j in st.Joints)
                {
                    Sim a = j.A, b = j.B;
                    Anchors(j, out var pa, out var pb, out var ra, out var rb);
                    var delta = pb - pa;
                    float len = delta.magnitude;
                    if (len > 1e-6f)
                    {
                        var n = delta / len;
                        float wa = a != null ? a.InvM + a.InvI * Cross(ra, n) * Cross(ra, n) : 0;
                        float wb = b != null ? b.InvM + b.InvI * Cross(rb, n) * Cross(rb, n) : 0;
                        float lambda = len / (wa + wb);
                        if (a != null) { a.C += n * (lambda * a.InvM); a.Th += a.InvI * Cross(ra, n) * lambda; a.Stamp++; }
                        if (b != null) { b.C -= n * (lambda * b.InvM); b.Th -= b.InvI * Cross(rb, n) * lambda; b.Stamp++; }
                    }
                    float ia = a?.InvI ?? 0, ib = b?.InvI ?? 0;
                    if (!j.Hinge.useLimits || ia + ib <= 0) continue;
                    float angle = Angle(j);
                    var lim = j.Hinge.limits;
                    float fix = angle < lim.min ? lim.min - angle : angle > lim.max ? lim.max - angle : 0;
                    if (fix == 0) continue;
                    fix *= Mathf.Deg2Rad / (ia + ib);
                    if (a != null) { a.Th += fix * ia; a.Stamp++; }
                    if (b != null) { b.Th -= fix * ib; b.Stamp++; }
                }
        }

        static void Anchors(JointSim j, out Vector2 pa, out Vector2 pb, out Vector2 ra, out Vector2 rb)
        {
            pa = j.A != null ? j.A.C + Rotate(j.La, j.A.Th) : j.La;
            pb = j.B != null ? j.B.C + Rotate(j.Lb, j.B.Th) : j.Lb;
            ra = j.A != null ? pa - j.A.C : Vector2.zero;
            rb = j.B != null ? pb - j.B.C : Vector2.zero;
        }

        static float Angle(JointSim j) => j.Diff0 + ((j.A?.Th ?? 0) - (j.B?.Th ?? 0)) * Mathf.Rad2Deg - j.Hinge.referenceAngle;

        // ---- messages ----
        static void SendMessages(Step st)
        {
            // Only Enter and Exit messages are sent from here. Unity also sends OnCollisionStay2D
            // and OnTriggerStay2D on each step that a pair keeps touching.
            var now = new Dictionary<long, Pair>();
            var parts = st.Parts;
            for (int i = 0; i < parts.Count; i++)
                for (int k = i + 1; k < parts.Count; k++)
                {
                    Part a = parts[i], b = parts[k];
                    if (a.Body == null && b.Body == null || a.Body != null && a.Body == b.Body) continue;
                    if (!LayersCollide(a.Layer, b.Layer) || a.Body != null && b.Body != null && st.Joined.Contains(Key(a.Body, b.Body))) continue;
                    bool trigger = a.Trigger || b.Trigger;
                    if (!trigger && a.Sim == null && b.Sim == null) continue;   // kinematic/static pairs give no collisions
                    var key = Key(a.Col, b.Col);
                    st.Contacts.TryGetValue(key, out var contact);
                    Shape sa = a.Now, sb = b.Now;
                    bool touching = trigger
                        ? Geometry.Overlap(sa, sb)
                        : contact != null || Geometry.AabbOverlap(sa, sb, Skin) && (Geometry.Overlap(sa, sb) || Geometry.Distance(sa, sb, Skin, out _, out _, out _) < Skin);
                    if (touching) now[key] = new Pair { A = a, B = b, Trigger = trigger, Contact = contact };
                }

            var before = _touching;
            _touching = now;
            foreach (var kv in now)
            {
                if (before.TryGetValue(kv.Key, out var old) && old.Trigger == kv.Value.Trigger) continue;
                if (old != null) Exit(old);
                Enter(kv.Value);
            }
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key)) Exit(kv.Value);
        }

        static void Enter(Pair p)
        {
            if (p.Trigger)
            {
                Send(p.A, "OnTriggerEnter2D", p.B.Col);
                Send(p.B, "OnTriggerEnter2D", p.A.Col);
                return;
            }
            Vector2 point, normal, velA, velB;   // normal towards A
            var c = p.Contact;
            if (c != null)
            {
                point = c.Point; velA = c.VelA; velB = c.VelB;
                normal = c.A == p.A ? c.Normal : -c.Normal;
                if (c.A != p.A) (velA, velB) = (velB, velA);
            }
            else
            {
                Shape sa = p.A.Now, sb = p.B.Now;
                if (Geometry.Overlap(sa, sb)) { var m = Geometry.Manifold(sa, sb); point = m[0].point; normal = m[0].normal; }
                else { Geometry.Distance(sa, sb, float.PositiveInfinity, out var pa, out var pb, out normal); point = (pa + pb) / 2; }
                velA = p.A.Velocity; velB = p.B.Velocity;
            }
            var forA = Collision(p.A, p.B, point, normal, velB - velA);
            var forB = Collision(p.B, p.A, point, -normal, velA - velB);
            // The moving side hears of the impact first.
            if (p.B.Sim != null && p.A.Sim == null) { Send(p.B, "OnCollisionEnter2D", forB); Send(p.A, "OnCollisionEnter2D", forA); }
            else { Send(p.A, "OnCollisionEnter2D", forA); Send(p.B, "OnCollisionEnter2D", forB); }
        }

        static void Exit(Pair p)
        {
            if (p.A.Col._destroyed || p.B.Col._destroyed) return;
            if (p.Trigger)
            {
                Send(p.A, "OnTriggerExit2D", p.B.Col);
                Send(p.B, "OnTriggerExit2D", p.A.Col);
                return;
            }
            Vector2 va = p.A.Body != null && p.A.Body.IsDynamic ? p.A.Body.velocity : Vector2.zero;
            Vector2 vb = p.B.Body != null && p.B.Body.IsDynamic ? p.B.Body.velocity : Vector2.zero;
            var forA = Collision(p.A, p.B, null, Vector2.zero, vb - va);
            var forB = Collision(p.B, p.A, null, Vector2.zero, va - vb);
            Send(p.A, "OnCollisionExit2D", forA);
            Send(p.B, "OnCollisionExit2D", forB);
        }

        /// <summary>
        /// Each Collision2D built here carries one averaged contact point on entry and none on
        /// exit. Unity's 2D contacts can report two points for a flat contact.
        /// </summary>
        static Collision2D Collision(Part self, Part other, Vector2? point, Vector2 normal, Vector2 relativeVelocity) => new Collision2D
        {
            collider = other.Col, otherCollider = self.Col, rigidbody = other.Body,
            relativeVelocity = relativeVelocity,
            _contacts = point != null ? new[] { new ContactPoint2D(point.Value, normal) } : new ContactPoint2D[0],
        };

        /// <summary>To the collider's object and, if it is another one, to its Rigidbody2D's object (as Unity does).</summary>
        static void Send(Part side, string message, object arg)
        {
            var go = side.Col._destroyed ? null : side.Col.gameObject;
            if (go != null && !go._destroyed) go.SendMessage(message, arg);
            var body = side.Body;
            if (body != null && !body._destroyed && body.gameObject != go && !body.gameObject._destroyed) body.gameObject.SendMessage(message, arg);
        }
    }

    /// <summary>The xy part of a Transform chain's world matrix (position, rotation and scale of every level).</summary>
    internal struct Affine2D
    {
        public float a, b, c, d, tx, ty;

        public Vector2 Apply(Vector2 p) => new Vector2(a * p.x + b * p.y + tx, c * p.x + d * p.y + ty);
        public float MaxScale => Math.Max((float)Math.Sqrt(a * a + c * c), (float)Math.Sqrt(b * b + d * d));
        public Vector2 Inverse(Vector2 w)
        {
            float det = a * d - b * c, x = w.x - tx, y = w.y - ty;
            if (Math.Abs(det) < 1e-12f) return new Vector2(x, y);
            return new Vector2((d * x - b * y) / det, (-c * x + a * y) / det);
        }

        public static Affine2D Of(Transform leaf)
        {
            // M = Local(root) * ... * Local(leaf), each Local = [R*S | p].
            double[] m = { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, t = { 0, 0, 0 };
            for (var tr = leaf; tr != null; tr = tr._parent)
            {
                var q = tr.m_LocalRotation; var s = tr.m_LocalScale; var p = tr.m_LocalPosition;
                double x = q.x, y = q.y, z = q.z, w = q.w;
                double[] r =
                {
                    (1 - 2 * (y * y + z * z)) * s.x, 2 * (x * y - w * z) * s.y, 2 * (x * z + w * y) * s.z,
                    2 * (x * y + w * z) * s.x, (1 - 2 * (x * x + z * z)) * s.y, 2 * (y * z - w * x) * s.z,
                    2 * (x * z - w * y) * s.x, 2 * (y * z + w * x) * s.y, (1 - 2 * (x * x + y * y)) * s.z,
                };
                var nm = new double[9]; var nt = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    for (int k = 0; k < 3; k++) nm[i * 3 + k] = r[i * 3] * m[k] + r[i * 3 + 1] * m[3 + k] + r[i * 3 + 2] * m[6 + k];
                    nt[i] = r[i * 3] * t[0] + r[i * 3 + 1] * t[1] + r[i * 3 + 2] * t[2] + (i == 0 ? p.x : i == 1 ? p.y : p.z);
                }
                m = nm; t = nt;
            }
            return new Affine2D { a = (float)m[0], b = (float)m[1], c = (float)m[3], d = (float)m[4], tx = (float)t[0], ty = (float)t[1] };
        }
    }

    /// <summary>A collider's shape in one space: a circle, or loops of points (closed and solid for polygons and boxes, open for edges).</summary>
    internal sealed class Shape
    {
        public bool IsCircle;
        public Vector2 Center;
        public float Radius;
        public Vector2[][] Loops = new Vector2[0][];
        public bool Closed, Solid;
        public Vector2 Min, Max;

        public static Shape Circle(Vector2 c, float r)
        {
            r = Math.Abs(r);
            return new Shape { IsCircle = true, Center = c, Radius = r, Solid = true, Min = c - new Vector2(r, r), Max = c + new Vector2(r, r) };
        }

        public static Shape Polygon(Vector2[][] loops, bool closed)
        {
            var s = new Shape { Loops = loops, Closed = closed, Solid = closed };
            s.Bound();
            return s;
        }

        void Bound()
        {
            Min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
            Max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
            foreach (var l in Loops) foreach (var p in l) { Min = Vector2.Min(Min, p); Max = Vector2.Max(Max, p); }
        }

        /// <summary>Rotated by (cos, sin) about the origin, then moved by offset.</summary>
        public Shape Moved(Vector2 offset, float cos, float sin)
        {
            Vector2 M(Vector2 p) => new Vector2(cos * p.x - sin * p.y + offset.x, sin * p.x + cos * p.y + offset.y);
            if (IsCircle) return Circle(M(Center), Radius);
            var loops = new Vector2[Loops.Length][];
            for (int i = 0; i < loops.Length; i++)
            {
                var l = Loops[i]; var n = new Vector2[l.Length];
                for (int k = 0; k < l.Length; k++) n[k] = M(l[k]);
                loops[i] = n;
            }
            var s = new Shape { Loops = loops, Closed = Closed, Solid = Solid };
            s.Bound();
            return s;
        }

        public Vector2 Middle => (Min + Max) / 2;
    }

    /// <summary>Plain 2D geometry on shapes: overlap, distance, penetration, rays, mass.</summary>
    internal static class Geometry
    {
        const float Tolerance = 0.005f;       // contact points this close to the nearest one are averaged
        static readonly List<Vector2> _segA = new List<Vector2>(), _segB = new List<Vector2>();

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        public static bool AabbOverlap(Shape a, Shape b, float margin) =>
            a.Min.x - margin <= b.Max.x && b.Min.x - margin <= a.Max.x && a.Min.y - margin <= b.Max.y && b.Min.y - margin <= a.Max.y;

        /// <summary>The segments of s whose boxes come within margin of the box [min, max], as point pairs.</summary>
        static void Segments(Shape s, Vector2 min, Vector2 max, float margin, List<Vector2> into)
        {
            into.Clear();
            foreach (var l in s.Loops)
            {
                int n = l.Length, m = s.Closed ? n : n - 1;
                if (n < 2) continue;
                for (int i = 0; i < m; i++)
                {
                    Vector2 p = l[i], q = l[(i + 1) % n];
                    if (Math.Max(p.x, q.x) < min.x - margin || Math.Min(p.x, q.x) > max.x + margin
                        || Math.Max(p.y, q.y) < min.y - margin || Math.Min(p.y, q.y) > max.y + margin) continue;
                    into.Add(p); into.Add(q);
                }
            }
        }

        public static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / l);
        }

        /// <summary>Whether two segments meet; proper: only a true crossing counts (not a touch at an end, not lying along).</summary>
        public static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 x, bool proper = false)
        {
            Vector2 r = b - a, s = d - c, ca = c - a;
            float den = Cross(r, s);
            x = a;
            if (Math.Abs(den) <= 1e-9f * (r.magnitude * s.magnitude + 1e-12f))
            {
                if (proper) return false;
                float rr = r.sqrMagnitude;
                if (rr < 1e-12f || Math.Abs(Cross(ca, r)) > 1e-6f * (ca.magnitude + 1) * r.magnitude) return false;
                float t0 = Vector2.Dot(ca, r) / rr, t1 = Vector2.Dot(d - a, r) / rr;
                if (t0 > t1) (t0, t1) = (t1, t0);
                if (t1 < 0 || t0 > 1) return false;
                x = a + r * ((Math.Max(0, t0) + Math.Min(1, t1)) / 2);
                return true;
            }
            float t = Cross(ca, s) / den, u = Cross(ca, r) / den;
            x = a + r * t;
            return proper ? t > 0 && t < 1 && u > 0 && u < 1 : t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 p, out Vector2 q)
        {
            if (SegmentsIntersect(a, b, c, d, out var x)) { p = q = x; return 0; }
            Vector2 r = b - a, s = d - c;
            float rr = r.sqrMagnitude;
            if (rr > 1e-12f && Math.Abs(Cross(r, s)) <= 1e-4f * r.magnitude * s.magnitude)
            {
                // Parallel sides facing each other: the middle of the part they share.
                float t0 = Vector2.Dot(c - a, r) / rr, t1 = Vector2.Dot(d - a, r) / rr;
                float lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(1, Math.Max(t0, t1));
                if (lo <= hi)
                {
                    p = a + r * ((lo + hi) / 2);
                    q = ClosestOnSegment(p, c, d);
                    return (p - q).magnitude;
                }
            }
            p = a; q = ClosestOnSegment(a, c, d);
            float best = (p - q).sqrMagnitude;
            void Try(Vector2 pp, Vector2 qq, ref Vector2 bp, ref Vector2 bq) { float e = (pp - qq).sqrMagnitude; if (e < best) { best = e; bp = pp; bq = qq; } }
            Try(b, ClosestOnSegment(b, c, d), ref p, ref q);
            Try(ClosestOnSegment(c, a, b), c, ref p, ref q);
            Try(ClosestOnSegment(d, a, b), d, ref p, ref q);
            return (float)Math.Sqrt(best);
        }

        /// <summary>Inside a circle, or inside a closed shape (even-odd over its paths). Edges have no inside.</summary>
        public static bool Inside(Shape s, Vector2 p)
        {
            if (s.IsCircle) return (p - s.Center).sqrMagnitude < s.Radius * s.Radius;
            if (!s.Solid || p.x < s.Min.x || p.x > s.Max.x || p.y < s.Min.y || p.y > s.Max.y) return false;
            bool inside = false;
            foreach (var l in s.Loops)
                for (int i = 0, j = l.Length - 1; i < l.Length; j = i++)
                {
                    Vector2 a = l[i], b = l[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
            return inside;
        }

        /// <summary>Distance from p to the shape's outline (closest point q), searched within limit.</summary>
        public static float ToOutline(Shape s, Vector2 p, out Vector2 q, float limit = float.PositiveInfinity)
        {
            if (s.IsCircle)
            {
                var v = p - s.Center;
                float len = v.magnitude;
                q = s.Center + (len > 1e-9f ? v / len : Vector2.up) * s.Radius;
                return Math.Abs(len - s.Radius);
            }
            q = p;
            float best = limit;
            foreach (var l in s.Loops)
            {
                int n = l.Length, m = s.Closed ? n : n - 1;
                if (n == 1 && (l[0] - p).magnitude < best) { best = (l[0] - p).magnitude; q = l[0]; }
                for (int i = 0; i < m; i++)
                {
                    Vector2 a = l[i], b = l[(i + 1) % n];
                    float dx = Math.Max(Math.Max(Math.Min(a.x, b.x) - p.x, 0), p.x - Math.Max(a.x, b.x));
                    float dy = Math.Max(Math.Max(Math.Min(a.y, b.y) - p.y, 0), p.y - Math.Max(a.y, b.y));
                    if (dx * dx + dy * dy >= best * best) continue;
                    var c = ClosestOnSegment(p, a, b);
                    float e = (c - p).magnitude;
                    if (e < best) { best = e; q = c; }
                }
            }
            return best;
        }

        public static bool Overlap(Shape a, Shape b)
        {
            if (!AabbOverlap(a, b, 0)) return false;
            if (a.IsCircle && b.IsCircle) return (a.Center - b.Center).sqrMagnitude < (a.Radius + b.Radius) * (a.Radius + b.Radius);
            if (a.IsCircle) return CircleOverlaps(a, b);
            if (b.IsCircle) return CircleOverlaps(b, a);
            Segments(a, b.Min, b.Max, 0, _segA);
            Segments(b, a.Min, a.Max, 0, _segB);
            for (int i = 0; i < _segA.Count; i += 2)
                for (int k = 0; k < _segB.Count; k += 2)
                    if (SegmentsIntersect(_segA[i], _segA[i + 1], _segB[k], _segB[k + 1], out _, true)) return true;
            if (b.Solid) foreach (var l in a.Loops) if (l.Length > 0 && Inside(b, l[0])) return true;
            if (a.Solid) foreach (var l in b.Loops) if (l.Length > 0 && Inside(a, l[0])) return true;
            return false;
        }

        static bool CircleOverlaps(Shape c, Shape s) => Inside(s, c.Center) || ToOutline(s, c.Center, out _, c.Radius) < c.Radius;

        /// <summary>
        /// Gap between two shapes (0 when they cross), or +infinity beyond maxGap. Points: on a and on b (averaged over
        /// equally near features, so a flat contact gets its middle); normal points from b towards a.
        /// </summary>
        public static float Distance(Shape a, Shape b, float maxGap, out Vector2 pa, out Vector2 pb, out Vector2 normal)
        {
            if (a.IsCircle && b.IsCircle)
            {
                var v = a.Center - b.Center;
                float len = v.magnitude;
                normal = len > 1e-9f ? v / len : Vector2.up;
                pa = a.Center - normal * a.Radius; pb = b.Center + normal * b.Radius;
                float gap = Math.Max(0, len - a.Radius - b.Radius);
                return gap > maxGap ? float.PositiveInfinity : gap;
            }
            if (a.IsCircle || b.IsCircle)
            {
                bool swap = !a.IsCircle;
                Shape c = swap ? b : a, s = swap ? a : b;
                float len = ToOutline(s, c.Center, out var q);
                bool inside = Inside(s, c.Center);
                var v = c.Center - q;
                var n = len > 1e-9f ? (inside ? -v : v) / len : Fallback(c, s, q);
                var pc = c.Center - n * c.Radius;
                float gap = inside ? 0 : Math.Max(0, len - c.Radius);
                if (swap) { pa = q; pb = pc; normal = -n; } else { pa = pc; pb = q; normal = n; }
                return gap > maxGap ? float.PositiveInfinity : gap;
            }
            float margin = float.IsInfinity(maxGap) ? 1e6f : maxGap;
            Segments(a, b.Min, b.Max, margin, _segA);
            Segments(b, a.Min, a.Max, margin, _segB);
            float best = float.PositiveInfinity;
            Vector2 bp = a.Middle, bq = b.Middle;
            for (int i = 0; i < _segA.Count; i += 2)
                for (int k = 0; k < _segB.Count; k += 2)
                {
                    float e = SegmentDistance(_segA[i], _segA[i + 1], _segB[k], _segB[k + 1], out var p, out var q);
                    if (e < best) { best = e; bp = p; bq = q; }
                }
            if (best > maxGap) { pa = bp; pb = bq; normal = Vector2.up; return float.PositiveInfinity; }
            Vector2 sp = Vector2.zero, sq = Vector2.zero;
            int count = 0;
            for (int i = 0; i < _segA.Count; i += 2)
                for (int k = 0; k < _segB.Count; k += 2)
                    if (SegmentDistance(_segA[i], _segA[i + 1], _segB[k], _segB[k + 1], out var p, out var q) <= best + Tolerance) { sp += p; sq += q; count++; }
            pa = sp / count; pb = sq / count;
            normal = best > 1e-6f ? (bp - bq) / best : Fallback(a, b, bq);
            return best;
        }

        /// <summary>A normal from b towards a at b's point q when the gap is too small to give one: the nearest side of b, turned towards a.</summary>
        static Vector2 Fallback(Shape a, Shape b, Vector2 q)
        {
            Vector2 n;
            if (b.IsCircle) n = q - b.Center;
            else
            {
                n = Vector2.zero;
                float best = float.PositiveInfinity;
                foreach (var l in b.Loops)
                {
                    int cnt = l.Length, m = b.Closed ? cnt : cnt - 1;
                    for (int i = 0; i < m; i++)
                    {
                        Vector2 s0 = l[i], s1 = l[(i + 1) % cnt];
                        float e = (ClosestOnSegment(q, s0, s1) - q).sqrMagnitude;
                        if (e < best && (s1 - s0).sqrMagnitude > 1e-12f) { best = e; n = Vector2.Perpendicular(s1 - s0); }
                    }
                }
                if (Vector2.Dot(n, (a.IsCircle ? a.Center : a.Middle) - q) < 0) n = -n;
            }
            if (n.sqrMagnitude < 1e-12f) n = (a.IsCircle ? a.Center : a.Middle) - (b.IsCircle ? b.Center : b.Middle);
            return n.sqrMagnitude < 1e-12f ? Vector2.up : n.normalized;
        }

        /// <summary>How to push overlapping d out of s: along normal (from s towards d) by depth; point lies on the contact.</summary>
        public static void Penetration(Shape d, Shape s, out Vector2 normal, out float depth, out Vector2 point)
        {
            if (d.IsCircle && s.IsCircle)
            {
                var v = d.Center - s.Center;
                float len = v.magnitude;
                normal = len > 1e-9f ? v / len : Vector2.up;
                depth = d.Radius + s.Radius - len;
                point = s.Center + normal * s.Radius;
                return;
            }
            if (d.IsCircle || s.IsCircle)
            {
                bool swap = !d.IsCircle;
                Shape c = swap ? s : d, o = swap ? d : s;
                float len = ToOutline(o, c.Center, out var q);
                bool inside = Inside(o, c.Center);
                var v = c.Center - q;
                var n = len > 1e-9f ? (inside ? -v : v) / len : Fallback(c, o, q);
                depth = inside ? len + c.Radius : c.Radius - len;
                point = q;
                normal = swap ? -n : n;
                return;
            }
            depth = -1; normal = Vector2.up; point = d.Middle;
            if (s.Solid)
                foreach (var l in d.Loops)
                    foreach (var v in l)
                    {
                        if (!Inside(s, v)) continue;
                        float e = ToOutline(s, v, out var q);
                        if (e > depth && e > 1e-9f) { depth = e; normal = (q - v) / e; point = q; }
                    }
            if (d.Solid)
                foreach (var l in s.Loops)
                    foreach (var w in l)
                    {
                        if (!Inside(d, w)) continue;
                        float e = ToOutline(d, w, out var q);
                        if (e > depth && e > 1e-9f) { depth = e; normal = (w - q) / e; point = w; }
                    }
            if (depth >= 0) return;
            // Crossing outlines with no corner inside (an edge chain through a thin part): push along the crossed side.
            Segments(s, d.Min, d.Max, 0, _segB);
            Segments(d, s.Min, s.Max, 0, _segA);
            for (int k = 0; k < _segB.Count; k += 2)
                for (int i = 0; i < _segA.Count; i += 2)
                {
                    Vector2 a0 = _segB[k], a1 = _segB[k + 1];
                    if (!SegmentsIntersect(_segA[i], _segA[i + 1], a0, a1, out var x)) continue;
                    var n = Vector2.Perpendicular(a1 - a0).normalized;
                    if (Vector2.Dot(n, d.Middle - x) < 0) n = -n;
                    float deepest = 0;
                    foreach (var l in d.Loops) foreach (var v in l) deepest = Math.Max(deepest, -Vector2.Dot(v - a0, n));
                    normal = n; depth = Math.Max(deepest, 1e-4f); point = x;
                    return;
                }
            depth = 1e-4f;   // only touching
        }

        /// <summary>
        /// Contact points of overlapping d and s, with normals from s towards d: every corner of one inside the other (so a
        /// flat contact gets both ends), or one point for circles and for outlines that only cross.
        /// </summary>
        public static List<(Vector2 point, Vector2 normal)> Manifold(Shape d, Shape s)
        {
            var list = new List<(Vector2, Vector2)>();
            if (!d.IsCircle && !s.IsCircle)
            {
                if (s.Solid)
                    foreach (var l in d.Loops)
                        foreach (var v in l)
                        {
                            if (!Inside(s, v)) continue;
                            float e = ToOutline(s, v, out var q);
                            list.Add((v, e > 1e-7f ? (q - v) / e : Fallback(d, s, q)));
                        }
                if (d.Solid)
                    foreach (var l in s.Loops)
                        foreach (var w in l)
                        {
                            if (!Inside(d, w)) continue;
                            float e = ToOutline(d, w, out var q);
                            list.Add((w, e > 1e-7f ? (w - q) / e : -Fallback(s, d, q)));
                        }
                if (list.Count > 0) return list;
            }
            Penetration(d, s, out var n, out _, out var p);
            list.Add((p, n));
            return list;
        }

        /// <summary>Whether the straight path p0 to p1 crosses the shape's outline.</summary>
        public static bool PathCrosses(Vector2 p0, Vector2 p1, Shape s)
        {
            if ((p1 - p0).sqrMagnitude < 1e-12f) return false;
            if (s.IsCircle) return (ClosestOnSegment(s.Center, p0, p1) - s.Center).sqrMagnitude < s.Radius * s.Radius;
            Segments(s, Vector2.Min(p0, p1), Vector2.Max(p0, p1), 0, _segB);
            for (int k = 0; k < _segB.Count; k += 2)
                if (SegmentsIntersect(p0, p1, _segB[k], _segB[k + 1], out _)) return true;
            return false;
        }

        /// <summary>The farthest point of the shape from c.</summary>
        public static float Reach(Shape s, Vector2 c)
        {
            if (s.IsCircle) return (s.Center - c).magnitude + s.Radius;
            float r = 0;
            foreach (var l in s.Loops) foreach (var p in l) r = Math.Max(r, (p - c).magnitude);
            return r;
        }

        public static bool Raycast(Shape s, Vector2 o, Vector2 dir, float maxDist, out float t, out Vector2 normal)
        {
            t = 0; normal = -dir;
            if (Inside(s, o)) return true;
            if (dir.sqrMagnitude < 1e-12f) return false;
            if (s.IsCircle)
            {
                var f = o - s.Center;
                float b = Vector2.Dot(f, dir), disc = b * b - (f.sqrMagnitude - s.Radius * s.Radius);
                if (disc < 0) return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0 || t > maxDist) return false;
                normal = (o + dir * t - s.Center).normalized;
                return true;
            }
            var end = o + dir * Math.Min(maxDist, 1e6f);
            Segments(s, Vector2.Min(o, end), Vector2.Max(o, end), 0, _segB);
            float best = float.PositiveInfinity;
            for (int k = 0; k < _segB.Count; k += 2)
            {
                if (!SegmentsIntersect(o, end, _segB[k], _segB[k + 1], out var x)) continue;
                float e = (x - o).magnitude;
                if (e >= best) continue;
                best = e;
                var n = Vector2.Perpendicular(_segB[k + 1] - _segB[k]).normalized;
                normal = Vector2.Dot(n, dir) > 0 ? -n : n;
            }
            t = best;
            return !float.IsInfinity(best);
        }

        /// <summary>Centre of mass and moment of inertia about it, with the mass spread evenly over the shapes' area.</summary>
        public static void MassOf(IEnumerable<Shape> shapes, float mass, Vector2 origin, out Vector2 com, out float inertia)
        {
            double area = 0, cx = 0, cy = 0, i0 = 0;   // about origin
            foreach (var s in shapes)
            {
                if (s.IsCircle)
                {
                    var c = s.Center - origin;
                    double a = Math.PI * s.Radius * s.Radius;
                    area += a; cx += a * c.x; cy += a * c.y;
                    i0 += a * (s.Radius * s.Radius / 2.0 + c.sqrMagnitude);
                    continue;
                }
                if (!s.Solid) continue;
                foreach (var l in s.Loops)
                {
                    if (l.Length < 3) continue;
                    double la = 0, lx = 0, ly = 0, li = 0;
                    for (int k = 0; k < l.Length; k++)
                    {
                        Vector2 p = l[k] - origin, q = l[(k + 1) % l.Length] - origin;
                        double cr = (double)p.x * q.y - (double)p.y * q.x;
                        la += cr; lx += (p.x + q.x) * cr; ly += (p.y + q.y) * cr;
                        li += cr * ((double)p.x * p.x + (double)p.y * p.y + (double)p.x * q.x + (double)p.y * q.y + (double)q.x * q.x + (double)q.y * q.y);
                    }
                    double sign = la < 0 ? -1 : 1;
                    area += sign * la / 2; cx += sign * lx / 6; cy += sign * ly / 6; i0 += sign * li / 12;
                }
            }
            if (area < 1e-9)
            {
                com = origin;
                inertia = mass * 0.1f;   // no area (no colliders, or edges only): a plain guess
                return;
            }
            var offset = new Vector2((float)(cx / area), (float)(cy / area));
            com = origin + offset;
            inertia = (float)Math.Max(mass / area * i0 - mass * offset.sqrMagnitude, 1e-6);
        }
    }
}
