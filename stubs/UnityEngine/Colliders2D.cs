// Stand-in for Unity's 2D physics components: Rigidbody2D, the Collider2D shapes (circle, box, polygon, edge) and HingeJoint2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    /// <summary>A body: dynamic ones fall and bounce in Physics2D.Simulate; kinematic and static ones move only when code moves them.</summary>
    public class Rigidbody2D : Component, IEngineAwake
    {
        [SerializeField] RigidbodyType2D m_BodyType;
        [SerializeField] bool m_Simulated = true;
        [SerializeField] float m_Mass = 1;
        [SerializeField] float m_LinearDrag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] float m_GravityScale = 1;
        [SerializeField] PhysicsMaterial2D m_Material;
        internal Vector2 _velocity;
        internal float _angularVelocity;          // degrees per second, as Unity reports it
        internal Vector2 _force;                  // ForceMode2D.Force, applied over the next step
        internal float _torque;

        public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-4f); }
        public float drag { get => m_LinearDrag; set => m_LinearDrag = value; }
        public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = value; }
        public float gravityScale { get => m_GravityScale; set => m_GravityScale = value; }
        public PhysicsMaterial2D sharedMaterial { get => m_Material; set => m_Material = value; }
        public Vector2 velocity { get => _velocity; set => _velocity = value; }
        public float angularVelocity { get => _angularVelocity; set => _angularVelocity = value; }

        public Vector2 position
        {
            get => transform.position;
            // Setting position here moves the Transform at once and keeps its z; in Unity the new
            // position goes to the body, and the Transform follows only after the next physics
            // simulation step.
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        /// <summary>The angle about z in degrees.</summary>
        public float rotation
        {
            get => transform.eulerAngles.z;
            // Setting rotation here rewrites the Transform's z angle at once and keeps its x and y
            // angles; in Unity the body is rotated, and the Transform follows only after the next
            // physics simulation step.
            set { var e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }
        public Vector2 worldCenterOfMass { get { Physics2D.MassProperties(this, out var com, out _); return com; } }

        internal bool IsDynamic => m_BodyType == RigidbodyType2D.Dynamic;
        internal bool InWorld => m_Simulated && !_destroyed && gameObject != null && gameObject.activeInHierarchy;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!IsDynamic || !InWorld) return;
            if (mode == ForceMode2D.Impulse) _velocity += force / m_Mass; else _force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!IsDynamic || !InWorld) return;
            if (mode == ForceMode2D.Force) { _torque += torque; return; }
            Physics2D.MassProperties(this, out _, out var inertia);
            _angularVelocity += torque / inertia * Mathf.Rad2Deg;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!IsDynamic || !InWorld) return;
            Physics2D.MassProperties(this, out var com, out _);
            var r = position - com;
            AddForce(force, mode);
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        void IEngineAwake.EngineAwake() => Physics2D.AddBody(this);
        void OnDestroy() => Physics2D.BodiesChanged();
    }

    /// <summary>A collider: its world shape follows the Transform chain (position, rotation, scale).</summary>
    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;
        [SerializeField] PhysicsMaterial2D m_Material;
        internal int _version;                    // bumped when the shape's own data changes
        internal bool _registered;
        Shape _shape;
        int _shapeVersion = -1;
        Transform[] _chain = new Transform[0];
        Vector3[] _chainPos = new Vector3[0], _chainScale = new Vector3[0];
        Quaternion[] _chainRot = new Quaternion[0];
        Rigidbody2D _body;
        int _bodyStamp = -1, _bodyFrame = -1;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set { m_Offset = value; _version++; } }
        public PhysicsMaterial2D sharedMaterial { get => m_Material; set => m_Material = value; }

        /// <summary>The nearest Rigidbody2D on this object or above it.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                if (_bodyStamp != Physics2D._bodiesVersion || _bodyFrame != Time.frameCount || _body is not null && !_body)
                {
                    _body = gameObject.GetComponentInParent<Rigidbody2D>();
                    _bodyStamp = Physics2D._bodiesVersion; _bodyFrame = Time.frameCount;
                }
                return _body;
            }
        }

        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                var b = new Bounds();
                b.center = new Vector3((s.Min.x + s.Max.x) / 2, (s.Min.y + s.Max.y) / 2, transform.position.z);
                b.size = new Vector3(s.Max.x - s.Min.x, s.Max.y - s.Min.y, 0);
                return b;
            }
        }

        void OnEnable() => Physics2D.AddCollider(this);
        void OnDisable() => Physics2D.RemoveCollider(this);

        /// <summary>The shape in world space, rebuilt only when a transform on the chain or the shape data changed.</summary>
        internal Shape WorldShape()
        {
            if (_shape != null && _shapeVersion == _version && ChainUnchanged()) return _shape;
            int n = 0;
            for (var t = transform; t is not null; t = t._parent) n++;
            if (_chain.Length != n)
            {
                _chain = new Transform[n]; _chainPos = new Vector3[n]; _chainScale = new Vector3[n]; _chainRot = new Quaternion[n];
            }
            int i = 0;
            for (var t = transform; t is not null; t = t._parent, i++)
            {
                _chain[i] = t; _chainPos[i] = t.m_LocalPosition; _chainRot[i] = t.m_LocalRotation; _chainScale[i] = t.m_LocalScale;
            }
            _shape = Build(Affine2D.Of(transform));
            _shapeVersion = _version;
            return _shape;
        }

        bool ChainUnchanged()
        {
            int i = 0;
            for (var t = transform; t is not null; t = t._parent, i++)
            {
                if (i >= _chain.Length || !ReferenceEquals(_chain[i], t) || !t.m_LocalPosition.Equals(_chainPos[i])
                    || !t.m_LocalScale.Equals(_chainScale[i])) return false;
                Quaternion q = t.m_LocalRotation, r = _chainRot[i];
                if (q.x != r.x || q.y != r.y || q.z != r.z || q.w != r.w) return false;
            }
            return i == _chain.Length;
        }

        internal abstract Shape Build(Affine2D m);
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set { m_Radius = value; _version++; } }
        internal override Shape Build(Affine2D m) => Shape.Circle(m.Apply(offset), m_Radius * m.MaxScale);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set { m_Size = value; _version++; } }
        internal override Shape Build(Affine2D m)
        {
            Vector2 h = m_Size / 2, o = offset;
            var loop = new[] { m.Apply(o + new Vector2(-h.x, -h.y)), m.Apply(o + new Vector2(h.x, -h.y)), m.Apply(o + new Vector2(h.x, h.y)), m.Apply(o + new Vector2(-h.x, h.y)) };
            return Shape.Polygon(new[] { loop }, true);
        }
    }

    /// <summary>One or more closed paths; convex or concave. A point inside a path counts as overlap.</summary>
    public class PolygonCollider2D : Collider2D
    {
        [Serializable] internal class Path { public Vector2[] points = new Vector2[0]; }
        [SerializeField] Path[] m_Paths = new Path[0];

        public int pathCount
        {
            get => m_Paths.Length;
            set
            {
                int old = m_Paths.Length;
                Array.Resize(ref m_Paths, Math.Max(0, value));
                for (int i = old; i < m_Paths.Length; i++) m_Paths[i] = new Path();
                _version++;
            }
        }
        public Vector2[] points { get => m_Paths.Length > 0 ? GetPath(0) : new Vector2[0]; set => SetPath(0, value); }
        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].points.Clone();
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Length) pathCount = index + 1;
            m_Paths[index] = new Path { points = (Vector2[])points.Clone() };
            _version++;
        }
        internal override Shape Build(Affine2D m)
        {
            var loops = new List<Vector2[]>();
            foreach (var p in m_Paths)
            {
                if (p?.points == null || p.points.Length == 0) continue;
                var w = new Vector2[p.points.Length];
                for (int i = 0; i < w.Length; i++) w[i] = m.Apply(p.points[i] + offset);
                loops.Add(w);
            }
            return Shape.Polygon(loops.ToArray(), true);
        }
    }

    /// <summary>An open chain of segments, with no inside.</summary>
    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        public Vector2[] points { get => (Vector2[])m_Points.Clone(); set { m_Points = (Vector2[])value.Clone(); _version++; } }
        internal override Shape Build(Affine2D m)
        {
            var w = new Vector2[m_Points.Length];
            for (int i = 0; i < w.Length; i++) w[i] = m.Apply(m_Points[i] + offset);
            return Shape.Polygon(new[] { w }, false);
        }
    }

    /// <summary>A joint between the Rigidbody2D on its object and connectedBody (or a fixed world point when there is none).</summary>
    public class Joint2D : Behaviour
    {
        // Typed Object so that prefab data that leaves it unset keeps it null (no placeholder); "#Path" names the body's object.
        [SerializeField] Object m_ConnectedRigidBody;
        [SerializeField] bool m_EnableCollision;
        internal bool _registered;

        public Rigidbody2D connectedBody
        {
            get => m_ConnectedRigidBody as Rigidbody2D ?? (m_ConnectedRigidBody as GameObject)?.GetComponent<Rigidbody2D>();
            set => m_ConnectedRigidBody = value;
        }
        /// <summary>Whether the two joined bodies collide with each other (off by default, as in Unity).</summary>
        public bool enableCollision { get => m_EnableCollision; set => m_EnableCollision = value; }
        internal bool HasConnection => m_ConnectedRigidBody is not null;

        void OnEnable() => Physics2D.AddJoint(this);
        void OnDisable() => Physics2D.RemoveJoint(this);
    }

    public class AnchoredJoint2D : Joint2D
    {
        [SerializeField] Vector2 m_Anchor;
        [SerializeField] Vector2 m_ConnectedAnchor;
        [SerializeField] bool m_AutoConfigureConnectedAnchor = true;
        internal Object _configuredFor;
        internal bool _configured;

        /// <summary>In this object's local space.</summary>
        public Vector2 anchor { get => m_Anchor; set { m_Anchor = value; _configured = false; } }
        /// <summary>In the connected body's local space (world space without a connected body); recomputed when the joint
        /// starts while autoConfigureConnectedAnchor is on.</summary>
        public Vector2 connectedAnchor { get => m_ConnectedAnchor; set => m_ConnectedAnchor = value; }
        public bool autoConfigureConnectedAnchor { get => m_AutoConfigureConnectedAnchor; set => m_AutoConfigureConnectedAnchor = value; }
        internal void SetConnectedAnchor(Vector2 v) => m_ConnectedAnchor = v;
    }

    [Serializable]
    public struct JointAngleLimits2D
    {
        [SerializeField] float m_LowerAngle, m_UpperAngle;
        public float min { get => m_LowerAngle; set => m_LowerAngle = value; }
        public float max { get => m_UpperAngle; set => m_UpperAngle = value; }
    }

    /// <summary>Keeps the anchor points of the two bodies together; with useLimits it also keeps the angle between them in limits.</summary>
    public class HingeJoint2D : AnchoredJoint2D
    {
        [SerializeField] bool m_UseLimits;
        [SerializeField] JointAngleLimits2D m_AngleLimits;
        internal float _referenceAngle;

        public bool useLimits { get => m_UseLimits; set => m_UseLimits = value; }
        /// <summary>Degrees, of (this body's angle - connected body's angle) relative to that difference when the joint started.</summary>
        public JointAngleLimits2D limits { get => m_AngleLimits; set => m_AngleLimits = value; }
        public float referenceAngle => _referenceAngle;
    }
}
