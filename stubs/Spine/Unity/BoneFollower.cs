// Stand-in for spine-unity's BoneFollower: keeps its transform on a bone of a SkeletonRenderer.
using UnityEngine;

namespace Spine.Unity
{
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followBoneRotation = true;

        /// <summary>Follows the named bone; false when the skeleton has no such bone (yet).</summary>
        public bool SetBone(string name)
        {
            boneName = name;
            return FindBone() != null;
        }

        public virtual void LateUpdate() => Place(0);

        /// <summary>Moves the transform to the bone's world position; with followBoneRotation turns it as the skeleton's transform plus the given degrees.</summary>
        protected void Place(float extraRotation)
        {
            var bone = FindBone();
            if (bone == null) return;
            transform.position = bone.GetWorldPosition(skeletonRenderer.transform);
            if (followBoneRotation) transform.rotation = skeletonRenderer.transform.rotation * Quaternion.Euler(0, 0, extraRotation);
        }

        Bone FindBone() => skeletonRenderer != null && skeletonRenderer.Skeleton != null ? skeletonRenderer.Skeleton.FindBone(boneName) : null;
    }
}
