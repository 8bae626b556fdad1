/*
 * Runs the daily-reward popup. On Start it builds one DailyItemNew per configured day, highlights
 * CurrentDay and chooses which claim buttons to show. A claim, whether plain or doubled by a
 * rewarded ad, gives the prize and then goes through ClaimAction. ClaimAction advances the Daily
 * config and either closes the popup or offers to unlock the next day through another ad. The
 * static Instance lets ad-close callbacks re-show the popup's UI.
 */
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;

public class DailyPopupNew : MonoBehaviour
{
    /// <summary>
    /// Set to the current day's ItemConfiguration by PopulateDailyItems and RefreshDays; the claim
    /// paths give this item.
    /// </summary>
    private ItemConfiguration _currentPrize;

    public GameObject DailyItemPrefab;
    public GameObject DailyItemList;
    public int CurrentDay;

    public GameObject x2Button;
    public GameObject claimButton;
    public GameObject bigClaimButton;
    public GameObject ClaimContainer;
    public GameObject UnlockNextDayContainer;

    /// <summary>
    /// Assigned in OnEnable; the ad callbacks check it before re-enabling UI on it.
    /// </summary>
    public static GameObject Instance;

    public HorizontalItemSelector HorizontalItemSelector;

    /// <summary>
    /// Set once the day items exist, so later PopulateDailyItems calls only refresh them.
    /// </summary>
    protected bool _isItemsInit = false;

    protected void InitButtons()
    {
        UnlockNextDayContainer.SetActive(false);
        ClaimContainer.SetActive(true);
        // The doubled claim is offered only for gold prizes, and only when a rewarded ad is ready
        // or the game runs in the editor.
        if (_currentPrize.ItemType == ItemType.Gold)
        {
            if (GameAdManager.IsRewardedAdReady() ||
                ApplicationPlatform.IsEditor())
            {
                bigClaimButton.gameObject.SetActive(false);
                claimButton.gameObject.SetActive(false);
                x2Button.gameObject.SetActive(true);

                // After SkipButtonTimeout seconds the plain claim button appears beside the x2
                // button.
                Invoke("ClaimButtonShowTimer", Singleton<GameManager>.Instance.Config.GameSettings.SkipButtonTimeout);

                return;
            }
        }

        bigClaimButton.gameObject.SetActive(true);
        claimButton.gameObject.SetActive(false);
        x2Button.gameObject.SetActive(false);
    }

    protected void ClaimButtonShowTimer()
    {
        bigClaimButton.gameObject.SetActive(false);
        claimButton.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        GameAdManager.UnmuteGame();
        Instance = gameObject;

        UI.ToggleUI(gameObject, true);

        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    private void PlayOpenSound()
    {
        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.OpenDaily);
    }

    private void PlayUnlockSound()
    {
        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.UnlockDaily);
    }

    private void PlayMoveToNextDaySound()
    {
        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.MoveToNextDayDaily);
    }

    private void Start()
    {
        Invoke("PlayOpenSound", 1f);

        PopulateDailyItems();
        InitButtons();
    }

    public void Give2XGoldReward(bool success)
    {
        //give 1x
        _currentPrize.GiveToPlayer(false);
        // The first grant happens whether or not the ad succeeded.
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();

        // A failed ad gives no second grant, so the claim finishes here at single value.
        if (success == false)
        {
            UI.ToggleUI(gameObject, true);
            ClaimAction();

            return;
        }

        //give 2x
        _currentPrize.GiveToPlayer(false, OnGiveToPlayer);
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
    }

    public void GiveNextDailyDay()
    {
        UI.ToggleUI(gameObject, true);

        // PopulateDailyItems does not re-read CurrentDay after the first build. The day advanced
        // earlier by NextDay is the one that gets unlocked.
        Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.ResetDaily();
        PopulateDailyItems();
        InitButtons();

        PlayUnlockSound();

        GetItem(CurrentDay).ItemOrigin.Unlock();
    }

    public void AfterVideoOnNextDaily(bool success)
    {
        if (success == false)
        {
            UI.ToggleUI(gameObject, true);
            // The flag was raised before the ad; it is lowered here so ClaimAction does not treat
            // the day as unlocked.
            Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsAlreadyUnlockDailyNextDay = false;

            return;
        }

        GiveNextDailyDay();
    }

    public void OnClickNextDailyButton()
    {
        UI.ToggleUI(gameObject, false);
        // Raised before the ad plays; AfterVideoOnNextDaily lowers it again if the ad fails.
        Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsAlreadyUnlockDailyNextDay = true;
        if (ApplicationPlatform.IsEditor())
        {
            AfterVideoOnNextDaily(true);
        }
        else
        {
            GameAdManager.ShowVideoForReward(AfterVideoOnNextDaily, AdLocation.ItemStore, "daily skip day",
                flag =>
                {
                    if (Instance != null)
                    {
                        UI.ToggleUI(Instance, true);
                    }
                });
        }
    }

    public void OnClickClaimX2()
    {
        UI.ToggleUI(ClaimContainer, false);

        if (ApplicationPlatform.IsEditor())
        {
            Give2XGoldReward(true);

            return;
        }

        GameAdManager.ShowVideoForReward(Give2XGoldReward, AdLocation.ItemStore, "2x claim daily",
            flag =>
            {
                if (Instance != null)
                {
                    UI.ToggleUI(Instance, true);
                }
            });
    }

    public void ClaimAction()
    {
        // Read before ClaimReward so the value is the one from before claiming.
        bool lastDay = Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsLastDay();
        Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.ClaimReward();
        PopulateDailyItems();

        if (lastDay)
        {
            ClosePopup();
            return;
        }

        bool checkUnlockNextDay = Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsAvailableUnlockNextDay;

        // Shows the unlock offer only if the next day can be unlocked and has not been unlocked
        // yet.
        if (checkUnlockNextDay &&
            !Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsAlreadyUnlockDailyNextDay)
        {
            ShowUnlockNextDay();
        }
        // When the next day was already unlocked through an ad, this claim uses up the unlock and
        // the popup closes.
        if (Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsAlreadyUnlockDailyNextDay)
        {
            Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.IsAlreadyUnlockDailyNextDay = false;
            Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.DisableDailyUnlockNextDay();
            ClosePopup();
        }
    }

    public void ShowUnlockNextDay()
    {
        ClaimContainer.SetActive(false);
        UnlockNextDayContainer.SetActive(true);
        // Moves the highlight to the following day while the unlock offer is shown.
        NextDay();

        PlayMoveToNextDaySound();
    }

    public void ShowClaimContainer()
    {
        ClaimContainer.SetActive(true);
        UnlockNextDayContainer.SetActive(false);
    }

    public void OnGiveToPlayer(bool result)
    {
        ClaimAction();
    }

    public void OnClickClaimPrize()
    {
        Singleton<AnalyticsManager>.Instance.DailyGiftEvent(
            new DailyGiftEventParams {Day = CurrentDay, Claim = 1, Skipped = false});

        _currentPrize.GiveToPlayer(false, OnGiveToPlayer);
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
    }

    public void ClosePopup()
    {
        // Depends on a scene object named "CurrentCharacter" and on a BonusContainer existing
        // somewhere in the scene.
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = false;
        FindObjectOfType<BonusContainer>().Reset();

        Destroy(gameObject);
    }

    private void GoToDay()
    {
        HorizontalItemSelector.ChangePos(CurrentDay);
    }

    private void RefreshDays()
    {
        // Children are found in hierarchy order, so index i matches the day index used when they
        // were created.
        var items = DailyItemList.GetComponentsInChildren<DailyItemNew>();
        for (int i = 0; i < items.Length; ++i)
        {
            var day = items[i];

            if (i == CurrentDay)
            {
                day.ItemOrigin.Activate();
                _currentPrize = day.ItemConfig;
            }
            else
            {
                day.ItemOrigin.Deactivate();
            }

            // Days before the current one are also marked done. The current day is activated, and
            // all other days are deactivated.
            if (i < CurrentDay)
            {
                day.ItemOrigin.Done();
            }

            day.UpdateState(i, CurrentDay);
        }

        // Scrolls the selector to the current day 0.2 seconds later.
        Invoke("GoToDay", 0.2f);
    }

    [ContextMenu("First Day")]
    private void FirstDay()
    {
        CurrentDay = 0;
        RefreshDays();
    }

    [ContextMenu("Next Day")]
    private void NextDay()
    {
        CurrentDay++;
        RefreshDays();
    }

    protected DailyItemNew GetItem(int index)
    {
        var items = DailyItemList.GetComponentsInChildren<DailyItemNew>();

        // Throws if index is past the last day item.
        return items[index];
    }

    [ContextMenu("Populate")]
    private void PopulateDailyItems()
    {
        if (!_isItemsInit)
        {
            int day_index = 0;

            // This is the only place CurrentDay is read from config; afterwards it changes only
            // through NextDay and FirstDay.
            CurrentDay = Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.CurrentDay;

            var items = Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.Days;
            foreach (var item in items)
            {
                GameObject instance = Instantiate(DailyItemPrefab, DailyItemList.transform);
                var daily = instance.GetComponent<DailyItemNew>();
                daily.Init(item, this, day_index, CurrentDay);

                if (day_index == CurrentDay)
                {
                    _currentPrize = item;
                }

                ++day_index;
            }

            _isItemsInit = true;
        }

        RefreshDays();
    }
}
