/*
 * Plays a Spine coin animation together with the reward-gold sound. Non-OnDemand instances
 * subscribe to Player.OnGoldChanged while enabled and play on each gain; OnDemand ones play only
 * when PlayEffect is called. With FollowCameraSize, Update scales local position and scale by the
 * ratio of the main camera's current orthographic size to the one captured in Start.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class GoldParticles : MonoBehaviour
{
    public bool FollowCameraSize = false;
    private Camera _camera;
    private float _initialCameraSize;
    private Vector3 _initialPos;

    public bool OnDemand;
    
    public SkeletonAnimation Animation;
    [SpineAnimation(dataField = "AchieveCoins")]
    public string TypeAnimation;

    private void Start()
    {
        _camera = Camera.main;
        _initialCameraSize = _camera.orthographicSize;
        _initialPos = transform.localPosition;
    }

    private void OnEnable()
    {
        // OnDemand effects play only through PlayEffect. The others play on each gain of gold.
        if (!OnDemand)
            Player.OnGoldChanged += OnGoldUpdated;
    }

    private void OnDisable()
    {
        if (!OnDemand)
            Player.OnGoldChanged -= OnGoldUpdated;
    }

    private void OnGoldUpdated(int value, int difference)
    {
        // Only gains play the effect; spending and a zero difference do nothing.
        if (difference > 0)
            PlayEffect();
    }

    [ContextMenu("Test")]
    private void Test()
    {
        PlayEffect();
    }

    public void PlayEffect()
    {
        GetComponent<MeshRenderer>().enabled = true;
        Animation.AnimationState.SetAnimation(0, TypeAnimation, false);

        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RewardGold);
    }

    private void Update()
    {
        if (FollowCameraSize)
        {
            // Example: a camera that grows from size 5 to 10 doubles both the offset from the
            // parent and the scale.
            transform.localPosition = (_initialPos * (_camera.orthographicSize / _initialCameraSize));
            transform.localScale = Vector3.one * (_camera.orthographicSize / _initialCameraSize);
        }
    }
}
