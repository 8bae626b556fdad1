/*
 * Runs the chest-boost confirmation. Enabling the popup stores it in the static Instance and turns
 * its UI on. OnClickOpen succeeds at once in the editor and otherwise plays a rewarded video. On
 * success, OpenResult resets and boost-locks the chest named by the linked bonus container,
 * auto-opens that container's ChestButton and then destroys the popup.
 */
using System;
using EasyMobile;
using UnityEngine;

public class BoostChestPopup : MonoBehaviour
{
    public GameObject BonusContainer;
    
    /// <summary>
    /// Points at the most recently enabled popup, which lets the ad-close callback in OnClickOpen
    /// turn its UI off.
    /// </summary>
    public static GameObject Instance;
    
    private void OnEnable()
    {
        Instance = gameObject;
        UI.ToggleUI(this.gameObject, true);
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public void OpenResult(bool success)
    {
        if (!success)
        {
            ClosePopup();
            return;
        }
        
        Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.SpendSound);
        
        var chestName = BonusContainer.GetComponent<BonusContainer>().ChestName;
        Singleton<GameManager>.Instance.Config.ChestAndDaily.GetChest(chestName).ResetChest();
        Singleton<GameManager>.Instance.Config.ChestAndDaily.GetChest(chestName).BoostChestLock();

        var chestButton = BonusContainer.GetComponent<BonusContainer>().GetChestButton.GetComponent<ChestButton>();
        // Passing true marks the opening as automatic, so the button's next Reset keeps it in the
        // opened state once.
        chestButton.OpenChest(true);

        ClosePopup();
    }

    public void OnClickOpen()
    {
        UI.ToggleUI(this.gameObject, true);
        
        if( ApplicationPlatform.IsEditor() )
        {
            OpenResult(true);
            return;
        }

        GameAdManager.ShowVideoForReward(OpenResult, AdLocation.ItemStore, "open chest skip time", success =>
        {
            if (Instance != null) UI.ToggleUI(Instance, false);
        });
    }
    
    public void ClosePopup()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
