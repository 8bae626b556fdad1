using UnityEngine;

namespace Spine.Unity
{
    /// <summary>
    /// The project's bone follower for weapons held in hand: the renderer is set from code and an
    /// extra rotation (in degrees) is added to the followed rotation.
    /// </summary>
    public class CustomBoneFollower : BoneFollower
    {
        public float rotation;

        public SkeletonRenderer SkeletonRenderer
        {
            get { return skeletonRenderer; }
            set { skeletonRenderer = value; }
        }

        /// <summary>
        /// Public so a caller can snap the object onto the bone at once instead of waiting for the
        /// frame's LateUpdate.
        /// </summary>
        public override void LateUpdate()
        {
            Place(rotation);
        }
    }
}
