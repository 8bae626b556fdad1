/*
 * Drives an animated chest button. Opening plays the open animation once and disables the button's
 * UI. After the animation's length it shows the chest popup and records a knock on the named
 * chest. Reset runs on Start and on every enable, and returns the chest to the looping idle
 * animation.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class ChestButton : MonoBehaviour
{
    public SkeletonAnimation Chest;

    [SpineAnimation(dataField = "Chest")]
    public string IdleAnimation;

    [SpineAnimation(dataField = "Chest")]
    public string OpenAnimation;

    public string ChestName;

    private bool _chestOpened;

    private bool _isAutoOpened;

    private void Start()
    {
        Reset();
    }

    private void OnEnable()
    {
        UI.ToggleUI(this.gameObject, true);
        Reset();
    }
    
    public void Reset()
    {
        // An auto-opened chest skips exactly one reset, so the re-enable that follows an auto open
        // leaves the chest opened.
        if (_isAutoOpened)
        {
            _isAutoOpened = false;
            return;
        }
        
        _chestOpened = false;
        Chest.Initialize(false);
        
        if (Chest.AnimationState != null)
        {
            Chest.AnimationState.SetAnimation(0, IdleAnimation, true);
        }
    }
    
    public void OpenChest(bool isAutoOpened = false)
    {
        if (_chestOpened)
        {
            return;
        }

        _chestOpened = true;
        _isAutoOpened = isAutoOpened;
        UI.ToggleUI(this.gameObject, false);
        Chest.AnimationState.SetAnimation(0, OpenAnimation, false);

        var duration = Chest.Skeleton.Data.FindAnimation(OpenAnimation).Duration;
        
        Invoke(nameof(FinishOpenChest), duration);
    }

    public void FinishOpenChest()
    {
        Singleton<GameManager>.Instance.ShowChestPopup(ChestName, "bonus chest");
        Singleton<GameManager>.Instance.Config.ChestAndDaily.GetChest(ChestName).BoostChestKnock();
    }
}
