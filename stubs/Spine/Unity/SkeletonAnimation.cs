// Stand-in for spine-unity's SkeletonRenderer, SkeletonAnimation and ISkeletonAnimation: a skeleton instance and its AnimationState, advanced each frame.
// Skeleton file Assets/Spine/<skeletonName>.json: {"bones":[{"name":"root"},{"name":"head","parent":"root","x":0,"y":2}],"slots":[{"name":"zombie/head","bone":"head","attachment":"head","mesh":["head"]}],
//   "animations":[{"name":"Throw","duration":0.8,"events":[{"time":0.5,"name":"ThrowWeaponEvent","int":0,"float":0,"string":""}]}]}  ("mesh", "x", "y", "parent", event values optional)
using UnityEngine;

namespace Spine.Unity
{
    public interface ISkeletonAnimation { }

    public class SkeletonRenderer : MonoBehaviour
    {
        /// <summary>Name of the skeleton file under Assets/Spine/, set by prefab data.</summary>
        [SerializeField] protected string skeletonName;

        public Skeleton skeleton;
        public Skeleton Skeleton => skeleton;

        void Awake() => Initialize(false);

        /// <summary>Builds the skeleton from its data in the setup pose; unless overwrite, only when there is none yet.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = null;
            if (string.IsNullOrEmpty(skeletonName)) return;
            var data = SkeletonData.Load(skeletonName);
            if (data != null) skeleton = new Skeleton(data);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation
    {
        public AnimationState state;
        public AnimationState AnimationState => state;

        /// <summary>The animation played on track 0 when the skeleton is built.</summary>
        [SerializeField] protected string _animationName;
        public bool loop;
        public float timeScale = 1;

        public override void Initialize(bool overwrite)
        {
            if (skeleton != null && state != null && !overwrite) return;
            base.Initialize(overwrite);
            state = null;
            if (skeleton == null) return;
            state = new AnimationState(skeleton.Data);
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        /// <summary>The animation on track 0; setting another one starts it (with <see cref="loop"/>), an empty name clears the track.</summary>
        public string AnimationName
        {
            get => state == null ? _animationName : state.GetCurrent(0)?.Animation.Name;
            set
            {
                _animationName = value;
                if (state == null) return;
                var current = state.GetCurrent(0);
                if (current != null && current.Animation.Name == value) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        /// <summary>Clears every track and puts the skeleton back in its setup pose.</summary>
        public void ClearState()
        {
            state?.ClearTracks();
            skeleton?.SetToSetupPose();
        }

        void Update()
        {
            state?.Update(Time.deltaTime * timeScale);
        }
    }
}
