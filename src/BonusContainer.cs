/*
 * Drives the main-menu bonus slot. On every physics step it reads chest, daily, super-gift and
 * deal state from the game config and shows exactly one of five buttons. The priority is: daily
 * ready, then chest ready, then super gift available, then an active deal, and finally a wait
 * countdown to whichever of chest or daily comes first. The format strings are localized on Start
 * and again on every enable. The Reset methods let other code reset the chest and daily buttons
 * and hide the super-gift button.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusContainer : MonoBehaviour
{
    public string ChestName;
    public Text WaitText;
    public GameObject WaitButton;
    public GameObject GetChestButton;
    public GameObject GetDailyButton;
    public GameObject GetDealButton;
    public GameObject SuperGiftButton;
    public GameObject WaitWarningMark;
    public Text GetDealButtonText;
    /// <summary>
    /// The placeholders take hours, minutes and seconds, each padded to two digits.
    /// </summary>
    string _dealFormat = "Deal ends in\n{0:00}:{1:00}:{2:00}";
    string _chestFormat = "{0:00}:{1:00}:{2:00}\n to Chest";
    string _dailyFormat = "{0:00}:{1:00}:{2:00}\n to Daily";

    private void Start()
    {
        _dealFormat = "Deal ends in\n{0:00}:{1:00}:{2:00}".Localized();
        _chestFormat = "{0:00}:{1:00}:{2:00}\n to Chest".Localized();
        _dailyFormat = "{0:00}:{1:00}:{2:00}\n to Daily".Localized();
    }

    private void OnEnable()
    {
        _dealFormat = "Deal ends in\n{0:00}:{1:00}:{2:00}".Localized();
        _chestFormat = "{0:00}:{1:00}:{2:00}\n to Chest".Localized();
        _dailyFormat = "{0:00}:{1:00}:{2:00}\n to Daily".Localized();
    }

    public void ResetDaily()
    {
        GetDailyButton.GetComponent<DailyButton>().Reset();
    }

    public void ResetChest()
    {
        GetChestButton.GetComponent<ChestButton>().Reset();
    }

    public void ResetSuperGift()
    {
        SuperGiftButton.SetActive(false);
    }

    public void Reset()
    {
        this.ResetDaily();
        this.ResetChest();
        this.ResetSuperGift();
    }

    void FixedUpdate()
    {
        var chestTime = GameManager.Instance.Config.ChestAndDaily.GetChest(ChestName).TimeToChest();
        var dailyTime = GameManager.Instance.Config.ChestAndDaily.Daily.TimeToDaily();
        // Controls the warning mark and whether the wait button can be clicked, independent of
        // which button is chosen below.
        var isChestWaitButtonEnabled = GameManager.Instance.Config.ChestAndDaily.GetChest(ChestName).IsBoostChestUnlock();
        var deal = GameManager.Instance.Config.Shop.GetCurrentDeal(true);

        var isActiveWaitButton = false;
        var isActiveSuperGift = false;
        var isActiveGetDailyButton = false;
        var isActiveGetChestButton = false;
        var isActiveDealButton = false;

        // A negative remaining time means the bonus is already available.
        if (dailyTime.TotalSeconds < 0)
            isActiveGetDailyButton = true;
        else if (chestTime.TotalSeconds < 0)
            isActiveGetChestButton = true;
        else if (SuperGiftPopup.IsActual())
        {
            isActiveSuperGift = true;
        }
        else
        {
            if (deal != null && deal.TimeToEnd().TotalSeconds > 0)
            {
                isActiveDealButton = true;
                var time = deal.TimeToEnd();
                // Whole days count as hours; a deal 26 hours away shows 26:00:00.
                GetDealButtonText.text = string.Format(_dealFormat, (int)time.TotalHours, time.Minutes, time.Seconds);
            }
            else
            {
                // Counts down to whichever bonus is nearer. For example, a chest in 1h30m and a
                // daily in 5h give "01:30:00 to Chest". A tie shows the daily text.
                if (chestTime.TotalSeconds < dailyTime.TotalSeconds)
                {
                    isActiveWaitButton = true;
                    WaitText.text = string.Format(_chestFormat, chestTime.Hours, chestTime.Minutes, chestTime.Seconds);
                }
                else
                {
                    isActiveWaitButton = true;
                    WaitText.text = string.Format(_dailyFormat, dailyTime.Hours, dailyTime.Minutes, dailyTime.Seconds);
                }
            }
        }
        // SetActive is called only when the wanted state differs from the current one, so the
        // buttons are not toggled on every step.
        if (isActiveGetDailyButton != GetDailyButton.gameObject.activeInHierarchy)
            GetDailyButton.SetActive(isActiveGetDailyButton);

        if (isActiveGetChestButton != GetChestButton.gameObject.activeInHierarchy)
            GetChestButton.SetActive(isActiveGetChestButton);

        if (isActiveSuperGift != SuperGiftButton.gameObject.activeInHierarchy)
            SuperGiftButton.SetActive(isActiveSuperGift);

        if (isActiveWaitButton != WaitButton.gameObject.activeInHierarchy)
            WaitButton.gameObject.SetActive(isActiveWaitButton);

        if (isActiveDealButton != GetDealButton.gameObject.activeInHierarchy)
            GetDealButton.SetActive(isActiveDealButton);

        // When the chest boost is unlocked, the warning mark shows and the wait button takes
        // clicks; otherwise both are off. The pair is updated only when the mark's state changes.
        if (isChestWaitButtonEnabled != WaitWarningMark.gameObject.activeInHierarchy)
        {
            WaitWarningMark.gameObject.SetActive(isChestWaitButtonEnabled);
            WaitButton.GetComponent<Button>().enabled = isChestWaitButtonEnabled;
        }
    }
}
