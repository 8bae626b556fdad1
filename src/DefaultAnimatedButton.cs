/*
 * Plays a Spine skeleton's appear animation once on start. The first time a Spine event named
 * EndEventName fires, it switches track 0 to the looping idle animation. isStarted then stays
 * true, so later matching events do nothing. If the appear animation never raises that event, the
 * idle loop never starts.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class DefaultAnimatedButton : MonoBehaviour {
    public SkeletonAnimation AnimatedButton;

    [SpineAnimation(dataField: "AnimatedButton")]
    public string AppearAnimation;
    [SpineAnimation(dataField: "AnimatedButton")]
    public string IdleAnimation;
    [SpineEvent(dataField: "AnimatedButton")]
    public string EndEventName;

    protected bool isStarted;

    private void Start() {
        isStarted = false;
        AnimatedButton.Initialize(false);
        AnimatedButton.AnimationState.SetAnimation(0, AppearAnimation, false);
        AnimatedButton.AnimationState.Event += OnAnimationEnd;
    }

    public void OnAnimationEnd(TrackEntry trackEntry, Spine.Event e) {
        if (e.Data.Name != EndEventName) return;

        if (!isStarted) {
            AnimatedButton.AnimationState.SetAnimation(0, IdleAnimation, true);
            isStarted = true;
        }
        
    }
}
