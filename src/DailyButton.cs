/*
 * Runs a present button. It plays the open animation once and, after the animation's duration,
 * shows the daily popup. Reset returns it to the looping idle animation and allows another
 * opening.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class DailyButton : MonoBehaviour
{
    public SkeletonAnimation Present;

    [SpineAnimation(dataField = "Present")]
    public string IdleAnimation;
    
    [SpineAnimation(dataField = "Present")]
    public string OpenAnimation;

    private bool _dailyOpened;

    private void Start()
    {
        Reset();
    }
    
    public void Reset()
    {
        _dailyOpened = false;
        Present.AnimationState.SetAnimation(0, IdleAnimation, true);
    }

    public void OpenDaily()
    {
        // Clicks during or after the opening are ignored until Reset runs.
        if (_dailyOpened)
        {
            return;
        }

        _dailyOpened = true;
        Present.AnimationState.SetAnimation(0, OpenAnimation, false);

        var duration = Present.Skeleton.Data.FindAnimation(OpenAnimation).Duration;
        
        Invoke(nameof(FinishOpenDaily), duration);
    }

    private void FinishOpenDaily()
    {
        Singleton<GameManager>.Instance.ShowDailyPopup();
    }
}
