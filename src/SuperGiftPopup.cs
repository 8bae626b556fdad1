/*
 * Runs the super gift sequence. It shows a row of gifts from the game settings, and only the gift
 * at the current step can be opened, by watching a rewarded ad. Each success applies that gift and
 * advances the step stored in StatisticsManager. After the last gift, the step is reset, the gift
 * is marked as shown and a cooldown starts in the static TimeToUnlock. The static IsActual tells
 * other menus, such as the bonus slot, whether to offer the popup at all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EasyMobile;
using EasyMobile.UI;
using System;

public class SuperGiftPopup : MonoBehaviour
{
    /// <summary>
    /// Index of the next gift to open; it is stored in StatisticsManager so progress survives
    /// closing the popup.
    /// </summary>
    public int StepNumber;
    public List<Button> Buttons;
    public List<Spine.Unity.SkeletonAnimation> SkeletonAnimations;
    public List<GameObject> GiftViews;

    /// <summary>
    /// Because it is static, the cooldown lasts only for the running session. Its default value is
    /// already in the past, so the first check passes.
    /// </summary>
    public static DateTime TimeToUnlock;

    public static List<AbstractGiftData> GetItems()
    {
        return Settings.Items;
    }

    public static SuperGiftSettings Settings
    {
        get
        {
            return GameManager.Instance.Config.GameSettings.SuperGiftSettings;
        }
    }

    public static bool IsActual()
    {
        // Every item must be actual, so a single unavailable gift, such as double gold that is
        // already running, hides the whole offer.
        var items = GetItems();
        bool isAllItemsActuals = true;

        foreach (var item in items)
        {
            if (!item.IsActual())
            {
                isAllItemsActuals = false;
                break;
            }
        }

        // Available when the sequence has not been completed or its cooldown has passed, and the
        // feature is enabled.
        return (!GameManager.Instance.IsShowedSupperGift || DateTime.Now >= TimeToUnlock)
            && Settings.IsEnabled
            && isAllItemsActuals;
    }

    public void GiftView(GameObject view, AbstractGiftData giftData)
    {
        // Removes any earlier gift view before the data asset spawns a fresh one.
        view.transform.Clear();
        giftData.Instantiate(view.transform);
    }

    private void UpdateViews()
    {
        var items = GameManager.Instance.Config.GameSettings.SuperGiftSettings.Items;

        // Gifts beyond the number of view slots are not shown.
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (i < GiftViews.Count)
            {
                GiftView(GiftViews[i], item);
            }
        }
    }

    private void UpdateButtons()
    {
        for (int i = 0; i < Buttons.Count; i++)
        {
            // Only the current step's button is clickable and animated; the others are disabled
            // and reset to their setup pose. Once StepNumber reaches Buttons.Count, no button is
            // clickable.
            if (i == StepNumber)
            {
                Buttons[i].interactable = true;
                SkeletonAnimations[i].state.SetAnimation(0, "idle", true);
            }
            else
            {
                SkeletonAnimations[i].state.ClearTracks();
                SkeletonAnimations[i].skeleton.SetToSetupPose();
                Buttons[i].interactable = false;
            }
        }
    }

    protected void UpdateTimeToUnlock()
    {
        // With the debug menu open, the cooldown is one minute instead of four hours.
        if (GameManager.Instance.IsOpenedDebugMenu)
            TimeToUnlock = DateTime.Now + new TimeSpan(0, 1, 0);
        else
        {
            TimeToUnlock = DateTime.Now + new TimeSpan(4, 0, 0);
        }
    }

    // Use this for initialization
    void Start()
    {
        // A finished cooldown clears the shown flag, and then the cooldown is restarted below, so
        // each opening pushes TimeToUnlock ahead again.
        if (DateTime.Now >= TimeToUnlock)
            GameManager.Instance.IsShowedSupperGift = false;

        UpdateTimeToUnlock();
        StepNumber = StatisticsManager.Instance.SuperGiftStepNumber;
        UpdateButtons();
        UpdateViews();
        AnalyticsManager.Instance.ShowSuperGift();
    }

    public void ClickToOpen(int Step)
    {
        // Locks the popup's buttons during the ad; Give unlocks them when the ad ends.
        UI.ToggleUI(gameObject, false);
        if (ApplicationPlatform.IsEditor())
        {
            Give(true);
        }
        else
        {
            // The first callback receives the reward result; the second runs when the ad closes
            // and refreshes the buttons.
            GameAdManager.ShowVideoForReward((isSuccess) =>
            {
                Give(isSuccess);
            }, AdLocation.MainMenu, "super gift", (result) =>
            {
                UpdateButtons();
            });
        }
    }

    public AbstractGift GetCurrentGift()
    {
        // Relies on UpdateViews having spawned a gift under this step's view, where
        // GetComponentInChildren finds it.
        return GiftViews[StepNumber].GetComponentInChildren<AbstractGift>();
    }

    private SupperGiftParams GetAnalyticsEvent()
    {
        var currentGift = GetCurrentGift();

        return new SupperGiftParams()
        {
            Step = StepNumber,
            Type = currentGift.Data.Type(),
            Description = currentGift.Data.Description()
        };
    }

    void Give(bool isSuccess)
    {
        // A failed ad grants nothing and keeps the same step; only the UI and buttons are restored
        // below.
        if (isSuccess)
        {
            // The analytics event is sent before StepNumber advances, so it describes the gift
            // being opened.
            AnalyticsManager.Instance.RewardSuperGift(GetAnalyticsEvent());
            GetCurrentGift().Data.Apply();

            // A VIP character gift at once selects that character and starts a battle with it.
            if (GetCurrentGift().Data is VIPCharacterGiftData)
            {
                GameManager.Instance.SetCurrentCharacter(GameManager.Instance.SuperGiftCharacter);
                GameManager.Instance.SelectedGameType = BattleTypeEnum.Battle;
                GameManager.Instance.StartGame();
                GameManager.Instance.ClearSuggestGiftCharacterCache();
            }

            StepNumber++;
            StatisticsManager.Instance.SuperGiftStepNumber = StepNumber;

            // Example: with three items, opening step 2 makes StepNumber 3, so the stored step
            // goes back to 0 and the cooldown starts.
            if (StepNumber >= GameManager.Instance.Config.GameSettings.SuperGiftSettings.Items.Count)
            {
                StatisticsManager.Instance.SuperGiftStepNumber = 0;
                GameManager.Instance.IsShowedSupperGift = true;
                UpdateTimeToUnlock();
                ClosePopup();
            }
        }

        // These calls still run after ClosePopup, because Destroy takes effect only at the end of
        // the frame.
        UI.ToggleUI(gameObject, true);
        UpdateButtons();
    }

    public void ClosePopup()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
}
