// Stand-in for spine-unity's SkeletonUtilityBone: an object named after a bone that follows it, or is left to physics in Override mode.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonUtilityBone : MonoBehaviour
    {
        public enum Mode { Follow, Override }

        /// <summary>The bone followed; empty means the object's own name.</summary>
        public string boneName;
        public Mode mode;
        public Transform parentReference;

        void LateUpdate()
        {
            if (mode != Mode.Follow) return;
            var renderer = GetComponentInParent<SkeletonRenderer>();
            var bone = renderer != null && renderer.Skeleton != null ? renderer.Skeleton.FindBone(string.IsNullOrEmpty(boneName) ? name : boneName) : null;
            if (bone != null) transform.position = bone.GetWorldPosition(renderer.transform);
        }
    }
}
