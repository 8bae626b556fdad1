// Stand-in for spine-unity's SkeletonRagdoll2D: one jointed dynamic body per bone, which the skeleton's object follows.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity.Modules
{
    /// <summary>
    /// On the Spine character's object, next to its SkeletonAnimation. Apply builds a child "RagdollRoot" holding, for the
    /// starting bone and every bone below it, an object named after the bone with a dynamic Rigidbody2D, a box-shaped
    /// PolygonCollider2D along the bone (on this object's layer) and a HingeJoint2D to the parent bone's body, all placed
    /// at the bones' current world positions. While applied the object is moved each frame so that the starting bone sits
    /// on its body (the bodies stay where physics put them). Remove destroys the bodies.
    /// </summary>
    public class SkeletonRagdoll2D : MonoBehaviour
    {
        /// <summary>The bone whose body is RootRigidbody; a bone the skeleton lacks means its root bone.</summary>
        [SerializeField] string startingBoneName = "pelvis";
        /// <summary>Degrees each joint may turn either way from the pose it started in.</summary>
        public float rotationLimit = 90;
        const float SleepSpeed = 0.2f, SleepTurn = 20, SleepWindow = 0.5f, WakeSpeed = 1;

        GameObject _root;
        Bone _startingBone;
        Dictionary<string, Rigidbody2D> _bodies;
        bool _asleep;

        public Rigidbody2D RootRigidbody { get; private set; }

        /// <summary>Where the skeleton's object would be with its starting bone on the root body.</summary>
        public Vector3 EstimatedSkeletonPosition
        {
            get
            {
                if (RootRigidbody == null || _startingBone == null) return transform.position;
                var offset = _startingBone.GetWorldPosition(transform) - transform.position;
                var p = RootRigidbody.position - (Vector2)offset;
                return new Vector3(p.x, p.y, transform.position.z);
            }
        }

        public void Apply()
        {
            if (_root != null) return;
            var skeleton = GetComponent<SkeletonRenderer>()?.Skeleton;
            if (skeleton == null || skeleton.Bones.Count == 0) return;
            _startingBone = skeleton.FindBone(startingBoneName) ?? skeleton.Bones.Items[0];
            _bodies = new Dictionary<string, Rigidbody2D>();
            _root = new GameObject("RagdollRoot");
            _root.layer = gameObject.layer;
            _root.transform.SetParent(transform, false);

            // Sizes in the skeleton's own units (the bodies sit under this object, so its scale applies to them too).
            var local = new Dictionary<Bone, Vector2>();
            foreach (var b in skeleton.Bones) local[b] = transform.InverseTransformPoint(b.GetWorldPosition(transform));
            float extent = 0;
            foreach (var a in local.Values) foreach (var b in local.Values) extent = Mathf.Max(extent, (a - b).magnitude);
            float width = extent > 0 ? extent * 0.08f : 0.1f;
            AddBody(_startingBone, null, local, width);
            RootRigidbody = _bodies[_startingBone.Data.Name];
            _asleep = false;
            StartCoroutine(Settle());
        }

        void AddBody(Bone bone, Rigidbody2D parent, Dictionary<Bone, Vector2> local, float width)
        {
            var go = new GameObject(bone.Data.Name);
            go.layer = gameObject.layer;
            go.transform.SetParent(_root.transform, false);
            go.transform.localPosition = local[bone];
            var body = go.AddComponent<Rigidbody2D>();

            // A box from the bone's start towards its first child; a bone without children continues its parent's
            // direction for half that length.
            var from = local[bone];
            Vector2 along;
            if (bone.Children.Count > 0) along = local[bone.Children.Items[0]] - from;
            else if (bone.Parent != null) along = (from - local[bone.Parent]) * 0.5f;
            else along = Vector2.zero;
            if (along.magnitude < width) along = along.magnitude > 1e-6f ? along.normalized * width : new Vector2(0, width);
            var side = new Vector2(-along.y, along.x).normalized * (width / 2);
            var collider = go.AddComponent<PolygonCollider2D>();
            collider.points = new[] { -side, along - side, along + side, side };

            if (parent != null)
            {
                var hinge = go.AddComponent<HingeJoint2D>();
                hinge.connectedBody = parent;
                hinge.anchor = Vector2.zero;
                hinge.useLimits = true;
                hinge.limits = new JointAngleLimits2D { min = -rotationLimit, max = rotationLimit };
            }
            _bodies[bone.Data.Name] = body;
            foreach (var child in bone.Children) AddBody(child, body, local, width);
        }

        /// <summary>The body of the named bone, or null when the ragdoll is off or has no such bone.</summary>
        public Rigidbody2D GetRigidbody(string boneName) =>
            _root != null && _bodies.TryGetValue(boneName, out var body) ? body : null;

        /// <summary>Moves the skeleton's object to the position; the bodies stay where they are.</summary>
        public void SetSkeletonPosition(Vector3 position)
        {
            if (_root == null) { transform.position = position; return; }
            var bodiesPosition = _root.transform.position;
            transform.position = position;
            _root.transform.position = bodiesPosition;
        }

        public void Remove()
        {
            if (_root == null) return;
            StopAllCoroutines();
            Destroy(_root);
            _root = null;
            _bodies = null;
            RootRigidbody = null;
        }

        /// <summary>
        /// The physics stand-in has no sleeping, and a body held up by joints keeps part of each step's gravity in its
        /// velocity and creeps, so a ragdoll lying on the ground would never report a still root body. So the ragdoll
        /// falls asleep once no body has moved or turned faster than SleepSpeed / SleepTurn over a SleepWindow: from then
        /// on each physics step is undone for the bodies (pose kept, velocities zero) until code gives a body a velocity
        /// (seen in FixedUpdate) or a collision does (a body faster than WakeSpeed after a step).
        /// </summary>
        IEnumerator Settle()
        {
            var poses = new Dictionary<Rigidbody2D, Vector3>();
            float window = 0;
            while (_bodies != null)
            {
                yield return new WaitForFixedUpdate();
                if (_bodies == null) yield break;
                if (_asleep)
                {
                    foreach (var body in Bodies()) if (body.velocity.magnitude > WakeSpeed) _asleep = false;
                    if (_asleep)
                    {
                        foreach (var body in Bodies())
                        {
                            if (poses.TryGetValue(body, out var pose)) { body.position = pose; body.rotation = pose.z; }
                            body.velocity = Vector2.zero;
                            body.angularVelocity = 0;
                        }
                        continue;
                    }
                    poses.Clear();
                    window = 0;
                }
                window += Time.fixedDeltaTime;
                if (window < SleepWindow - 1e-4f && poses.Count > 0) continue;
                bool still = poses.Count > 0;
                foreach (var body in Bodies())
                {
                    var now = new Vector3(body.position.x, body.position.y, body.rotation);
                    if (!poses.TryGetValue(body, out var before) || ((Vector2)now - (Vector2)before).magnitude > SleepSpeed * window
                        || Mathf.Abs(Mathf.DeltaAngle(before.z, now.z)) > SleepTurn * window) still = false;
                    poses[body] = now;
                }
                window = 0;
                if (!still) continue;
                _asleep = true;
                foreach (var body in Bodies()) { body.velocity = Vector2.zero; body.angularVelocity = 0; }
            }
        }

        IEnumerable<Rigidbody2D> Bodies()
        {
            foreach (var body in _bodies.Values) if (body != null) yield return body;
        }

        void FixedUpdate()
        {
            if (!_asleep || _bodies == null) return;
            foreach (var body in Bodies()) if (body.velocity != Vector2.zero || body.angularVelocity != 0) _asleep = false;
        }

        void LateUpdate()
        {
            if (_root != null && RootRigidbody != null) SetSkeletonPosition(EstimatedSkeletonPosition);
        }
    }
}
