/*
 * Coordinates app-wide services from one object that survives scene loads. It loads the
 * configuration assets, decides when ads may show, opens popups by prefab name, sets up battles
 * before loading their scenes, and keeps the audio mixer and notification flags in line with
 * stored preferences. Config is filled lazily by CheckForConfig, and most members read it, so
 * anything that touches Config.GameSettings or Config.Shop assumes CheckForConfig has already run,
 * which Start does. Battle starters write the shared BattleConfiguration instance before a scene
 * loads, and MatchConfig later reads back the boss match that StartGame stored. Start also
 * schedules two deferred calls by method name and raises session and analytics events once, on the
 * instance that survives.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using System;
using EasyMobile;
using UnityEngine.Purchasing;
using System.Text.RegularExpressions;

public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Raised only by SetCurrentCharacter; the empty delegate start lets Invoke run with no
    /// subscribers. AddNewCharacter and SuggestCharacter change the character without raising it.
    /// </summary>
    public static event Action<CharacterData> OnCharacterChange = delegate { };
    public string BattleScene = "BattleScene";
    public string DucksScene = "DucksScene";
    public string BoxesScene = "BoxesScene";

    /// <summary>
    /// Not serialized, so scene or prefab values never override them; Start reads both from stored
    /// preferences and UpdateAudioMixer writes them back.
    /// </summary>
    [NonSerialized][HideInInspector] public bool MusicEnabled = true;
    [NonSerialized][HideInInspector] public bool SoundEnabled = true;

    public bool FirstRun = true;
    public BattleTypeEnum SelectedGameType = BattleTypeEnum.Battle;

    public bool IsShowedCharacterOffer;
    public bool IsShowedSupperGift;
	/// <summary>
	/// Filled by CheckForConfig when null; a value assigned in the scene stops CheckForConfig from
	/// loading any Resources asset.
	/// </summary>
	public GameConfiguration Config;
    public Player Player;
    /// <summary>
    /// Tracks message popups opened by ShowMessage so CloseMessages can close them together; the
    /// list is created only in Start of the instance that survives.
    /// </summary>
    [HideInInspector]
    public List<MessagePopup> Messages;
    [HideInInspector]
    public bool GameMuted;
    /// <summary>
    /// Set when a character is won and cleared when a battle or boxes round starts; while set,
    /// SuggestCharacter leaves the showcase alone so the won character stays visible.
    /// </summary>
    [HideInInspector]
    public bool WonCharacter;
    public bool SmartBot;

    /// <summary>
    /// Cleared after the first focus event of either kind, so the return popup in
    /// OnApplicationFocus waits for a later focus gain unless RSManager allows it on first start.
    /// </summary>
    public bool isFirstFocus = true;

    private bool _checkingForNotifications = false;
    private float _checkingForNotificationsTimeout = 1.0f;
    private float _checkingForNotificationsTimer = 1.0f;

    public bool IsOpenedDebugMenu;
    public bool IsGenerateAllDailyMissionsPack;

    /// <summary>
    /// Match for the current boss battle, stored by StartGame and returned by MatchConfig only
    /// while the battle type is BossBattle.
    /// </summary>
    protected BattleMatch _matchConfig;

	public GoldContainer GoldContainer;
    public NoAdsBanner NoAdsBanner;

    private CharacterData _superGiftCharacter;
    /// <summary>
    /// Screen name recorded when the membership popup was last requested; compared with
    /// CurrentScreen to avoid repeating the popup on the same screen.
    /// </summary>
    public static string OldCurrentScreen;

    public string DiamondMembershipSubscriptionPopupStaticName = "DiamondMembershipSubscriptionPopup";
    public UnityEvent OnSubscriptionEvent = new UnityEvent();


    /// <summary>
    /// Stored in CustomPlayerPrefs under "CustomHost"; reading gives an empty string when nothing
    /// has been saved.
    /// </summary>
    public string CustomHost
    {
        get
        {
            return CustomPlayerPrefs.GetString("CustomHost", string.Empty);
        }

        set
        {
            CustomPlayerPrefs.SetString("CustomHost", value, true);
        }
    }

    /// <summary>
    /// The active menu opened last. Throws if no Menu is in the scene, because the list is then
    /// empty; the shown callers read it only while a menu exists.
    /// </summary>
    public static string CurrentScreen
    {
        get
        {
            var menus = FindObjectsOfType<Menu>();
            return menus[menus.Length - 1].ToString();
        }
    }

    /// <summary>
    /// Persisted first-run flag, separate from the FirstRun field; it reads true until something
    /// writes false, such as ResetStatistics.
    /// </summary>
    public bool FirstSessionRun
    {
        get
        {
            return CustomPlayerPrefs.GetBool("FirstRun", true);
        }

        set
        {
            CustomPlayerPrefs.SetBool("FirstRun", value, true);
        }
    }

    /// <summary>
    /// Opens the membership popup with place "return" when the app regains focus on a menu scene,
    /// with no end-game screen or subscription popup open and the return option enabled in game
    /// settings.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        var subsPopup = FindObjectOfType<SubscriptionPopup>();
        if (hasFocus && FindObjectOfType<MenuManager>() != null && FindObjectOfType<EndGameScreen>() == null && GameManager.Instance.Config.GameSettings.IsEnabledReturnVIP && subsPopup == null)
        {
            if (!isFirstFocus || RSManager.Instance.VIPScreenFirstStart)
            {
                ShowDiamondMembershipSubscriptionPopup("return");
            }
        }
        isFirstFocus = false;
    }

	/// <summary>
	/// Loads each settings asset from Resources once, when Config is null, and runs the post-load
	/// hooks of the boss and priority-character configs, which need those assets to exist.
	/// DailyMissionsSettings.Init runs on every call, not only after the first load, so each use of
	/// MatchConfig, PlayerRewards or CanShowAds triggers it again.
	/// </summary>
	public void CheckForConfig()
	{
		if (Config == null)
		{
		    Config = new GameConfiguration();
            Config.Levels = Resources.Load<LevelsSettings>("Levels");
			Config.ChestAndDaily = Resources.Load<ChestAndDailySettings>("ChestAndDailySettings");
			Config.Shop = Resources.Load<ShopSettings>("ShopSettings");
            Config.GameSettings = Resources.Load<GameSettings>("GameSettings");
            Config.BattleMatchesSettings = Resources.Load<BattleMatchesSettings>("BattleMatchesSettings");
            Config.PlayerRewards = Resources.Load<PlayerRewards>("PlayerRewards");
            Config.I18NSettings = Resources.Load<I18NSettings>("I18NSettings");
            Config.DailyMissionsSettings = Resources.Load<DailyMissionsSettings>("DailyMissionsSettings");
            Config.BossBattleSettings = Resources.Load<BossBattleSettings>("BossBattleSettings");
            Config.BossBattleSettings.OnBossBattleSettingsLoaded();
            Config.BattlePriorityCharactersConfig = Resources.Load<BattlePriorityCharactersConfig>("BattlePriorityCharactersConfig");
            Config.BattlePriorityCharactersConfig.OnConfigLoaded();
		}

        if (Config.DailyMissionsSettings != null)
        {
            Config.DailyMissionsSettings.Init();
        }
	}

    public BattleMatch MatchConfig
    {
        get
        {
            // CheckForConfig runs first so BattleMatchesSettings exists before a normal match is
            // requested.
            CheckForConfig();
            // A boss battle plays the match that StartGame took from the boss settings.
            if (BattleConfiguration.Instance.BattleType == BattleTypeEnum.BossBattle) return _matchConfig;
            return Config.BattleMatchesSettings.GetCurrentMatch();
        }
    }

    /// <summary>
    /// Reloads the PlayerRewards asset when the field is null even though Config exists, which
    /// covers a Config assigned in the scene without it.
    /// </summary>
    public PlayerRewards PlayerRewards
    {
        get
        {
            CheckForConfig();
            if (Config.PlayerRewards == null)
            {
                Config.PlayerRewards = Resources.Load<PlayerRewards>("PlayerRewards");
            }
            return Config.PlayerRewards;
        }
    }

	/// <summary>
	/// Keeps the found container in the field because FindObjectOfType skips inactive objects, so
	/// once the container is hidden a fresh lookup could not find it to show it again. A destroyed
	/// reference compares equal to null in Unity, so after a scene change the lookup runs again.
	/// </summary>
	public void ToggleGoldContainer(bool enabling)
	{
		if (GoldContainer == null)
		{
			GoldContainer = FindObjectOfType<GoldContainer>();
		}
		if (GoldContainer != null)
		{
			GoldContainer.gameObject.SetActive(enabling);
		}
	}

    /// <summary>
    /// Same caching as ToggleGoldContainer, applied to the no-ads banner.
    /// </summary>
    public void ToggleNoAdsBanner(bool enabling)
    {
        if (NoAdsBanner == null)
        {
            NoAdsBanner = FindObjectOfType<NoAdsBanner>();
        }

        if (NoAdsBanner != null)
        {
            NoAdsBanner.gameObject.SetActive(enabling);
        }
    }

    /// <summary>
    /// Ads are off when the debug preference is set, when ads were bought away, or while the match
    /// count is at or below DisabledAdsBattles. With DisabledAdsBattles 3, match counts 0 to 3 give
    /// false and 4 gives true.
    /// </summary>
    public bool CanShowAds()
    {
        CheckForConfig();
        if (CustomPlayerPrefs.GetBool("DEBUG_ADS_DISABLED", false))
        {
            Debug.Log("ADs Disabled by debug var");
            return false;
        }

        if (Singleton<StatisticsManager>.Instance.AdsRemoved)
        {
            Debug.Log("ADs Disabled using IAP");
            return false;
        }
        else if (Singleton<StatisticsManager>.Instance.MatchesCount <= Config.GameSettings.DisabledAdsBattles)
        {
            Debug.Log("ADs Disabled by low matches count: " + Singleton<StatisticsManager>.Instance.MatchesCount.ToString());
            return false;
        }

        Debug.Log("ADs Enabled");
        return true;
    }

    /// <summary>
    /// A banner needs both ads allowed in general and the ShowBanner setting on.
    /// </summary>
    public bool CanShowBanner()
    {
        if (!CanShowAds())
        {
            return false;
        }
        else if (!Config.GameSettings.ShowBanner)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The checks run in order: ads allowed, the win-only rule, the tutorial exclusion, then the
    /// battle counter, so the counter is reset only when every earlier check passes.
    /// </summary>
    public bool CanShowInterstitialAd(string screen)
    {
        if (!CanShowAds())
        {
            return false;
        }

        if (Config.GameSettings.InterstitialAdShowOnlyAfterWin && screen != "after_battle_won")
        {
            return false;
        }

        if (screen == "after_tutorial")
        {
            return false;
        }

        // Shows once the stored count has reached InterstitialAdShowEachN, then resets the count
        // to 1. With EachN 3, counts 1 and 2 give false and 3 gives true. A missing key reads as
        // 1, so an EachN of 1 or less allows an ad every time.
        if (Config.GameSettings.InterstitialAdShowEachN <= CustomPlayerPrefs.GetInt("BattlesSinceAd", 1))
        {
            CustomPlayerPrefs.SetInt("BattlesSinceAd", 1, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The rating event goes to analytics only when the store review prompt can actually be
    /// requested.
    /// </summary>
    public void ShowRatingRequest()
    {
        if (StoreReview.CanRequestRating())
        {
            AnalyticsManager.Instance.RateApp();
            StoreReview.RequestRating();
        }
    }

    /// <summary>
    /// Prefers the price string localized by the store; without store data it falls back to the
    /// catalog Price, and returns an empty string when neither exists.
    /// </summary>
    public static string GetProductLocalizedString(string codename)
    {
        var iapProduct = InAppPurchasing.GetIAPProductByName(codename);
        var localizedInfo = InAppPurchasing.GetProductLocalizedData(codename);

        if (localizedInfo != null)
        {
            return localizedInfo.localizedPriceString;
        }
        else if (iapProduct != null && iapProduct.Price != String.Empty)
        {
            return iapProduct.Price;
        }

        return String.Empty;
    }

    /// <summary>
    /// Same order as GetProductLocalizedString. The catalog fallback is parsed with the current
    /// culture, and a failed parse leaves priceResult at 0, so 0 stands for both unknown and
    /// unparsable prices.
    /// </summary>
    public static decimal GetProductLocalizedPrice(string codename)
    {
        var iapProduct = InAppPurchasing.GetIAPProductByName(codename);
        var localizedInfo = InAppPurchasing.GetProductLocalizedData(codename);

        if (localizedInfo != null)
        {
            return localizedInfo.localizedPrice;
        }
        else if (iapProduct != null && iapProduct.Price != String.Empty)
        {
            decimal priceResult;
            decimal.TryParse(iapProduct.Price, out priceResult);
            return priceResult;
        }

        return 0;
    }

    public static string GetProductCurrency(string codename)
    {
        var iapProduct = InAppPurchasing.GetIAPProductByName(codename);
        var localizedInfo = InAppPurchasing.GetProductLocalizedData(codename);

        // The currency symbol is what is left of the localized price string once digits, commas
        // and dots are removed; the character class also removes pipe characters, but spaces stay.
        if (localizedInfo != null)
        {
            // With a store string of "$1.99" the result is "$".
            return Regex.Replace(localizedInfo.localizedPriceString, @"[\d|,.]", string.Empty);
        }
        else if (iapProduct != null && iapProduct.Price != String.Empty)
        {
            // Only store data yields a symbol; this branch and the final return both give an empty
            // string.
            decimal priceResult;
            decimal.TryParse(iapProduct.Price, out priceResult);
            return string.Empty;
        }

        return string.Empty;
    }



    /// <summary>
    /// Runs through Invoke one second after Start. It forwards any conversion data already received
    /// by the AppsFlyer callbacks, then registers attribution data with the payments service.
    /// </summary>
    void AppsFlyerConversationDataHandler()
    {
        
        if (AppsFlyerTrackerCallbacks.ConversionData != null)
        {
            Debug.Log("ConversionData = " + AppsFlyerTrackerCallbacks.ConversionData);
            AppsFlyerTrackerHandler.didReceiveConversionData(AppsFlyerTrackerCallbacks.ConversionData);
        }

        PaymentsAppStoreRealService.Instance.ReqisterFacebookData();
        PaymentsAppStoreRealService.Instance.RegisterAppsflyerData();

    }



    /// <summary>
    /// Runs on every instance, including a duplicate that Start later destroys.
    /// </summary>
    void Awake()
    {
        AndroidRequestIdentifierAsync();
        RegisterPushToken();

    }

    /// <summary>
    /// The AppsFlyer setup and the first CheckForConfig come before the duplicate check, so they
    /// run on every instance.
    /// </summary>
    void Start()
    {
        AppsFlyer.setAppsFlyerKey(APPSFLYER_DEV_KEY);
        AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");
        AppsFlyer.init(APPSFLYER_DEV_KEY, "AppsFlyerTrackerCallbacks");

        CheckForConfig();
        // DontDestroyOnLoad followed by the Instance comparison keeps only the first manager
        // across scene loads; a later copy is destroyed and skips the rest of setup.
        DontDestroyOnLoad(gameObject);
        if (Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Messages = new List<MessagePopup>();
            CheckForConfig();

            Debug.Log("Starting Gamemanager");

            Player = Player.Instance;

            Debug.Log("Player loaded");

            // Logging sessions
            Singleton<StatisticsManager>.Instance.TotalSessionCount++;
            
            Debug.Log("Total Sessions Increased");

            Debug.Log("Game Ads Init");
            GameAdManager.Init();

            Debug.Log("Checking Music and Sound");
            MusicEnabled = CustomPlayerPrefs.GetBool("MusicEnabled", true);
            SoundEnabled = CustomPlayerPrefs.GetBool("SoundEnabled", true);

            // Writes the flag as true when it is stored true or missing; a stored false is left
            // unchanged.
            if (CustomPlayerPrefs.GetBool("DEBUG_AD_DISABLED", true))
            {
                CustomPlayerPrefs.SetBool("DEBUG_AD_DISABLED", true, true);
            }

            Debug.Log("Updating Audio Mixer");
            UpdateAudioMixer();

            // Initializing interstitial stuff
            Invoke("PreloadInterstitial", 1f);
            // Both deferred calls are found by method name, so renaming PreloadInterstitial or
            // AppsFlyerConversationDataHandler stops them without any compile error.
            Invoke("AppsFlyerConversationDataHandler", 1f);
            SuggestCharacter();

            // initialize notifications permissions
            CheckAndAskForNotifications();

            // A first launch reports the first-start event and, after a short wait, the
            // notification status; later launches report a plain app start.
            if (Singleton<StatisticsManager>.Instance.LaunchedFirstTime)
            {
                Singleton<AnalyticsManager>.Instance.FirstStartEvent();
                StartCoroutine(CheckIfNotificationsEnabled());
            }
            else
            {
                Singleton<AnalyticsManager>.Instance.StartAppEvent();
            }
            Singleton<PlayerRewardManager>.Instance.ResetDailyParameters(false);
        }
    }

    /// <summary>
    /// CanShowAds is checked when Invoke fires, one second after Start, not when it was scheduled.
    /// </summary>
    void PreloadInterstitial()
    {
        if (CanShowAds())
        {
            GameAdManager.PreloadInterstitial();
        }
    }

    /// <summary>
    /// Chosen once by GameSettings and cached until ClearSuggestGiftCharacterCache empties the
    /// field, so repeated reads offer the same character.
    /// </summary>
    public CharacterData SuperGiftCharacter
    {
        get
        {
            if (_superGiftCharacter == null)
            {
                _superGiftCharacter = GameManager.Instance.Config.GameSettings.SuggestCharacterForSuperGift();
            }

            return _superGiftCharacter;
        }
    }

    public void ClearSuggestGiftCharacterCache()
    {
        _superGiftCharacter = null;
    }
    
    /// <summary>
    /// Replaces the current character with a suggestion only when an object named
    /// "CurrentCharacter" is in the scene, no character was just won, and no end-game screen is
    /// open; otherwise the current character stays.
    /// </summary>
    public void SuggestCharacter()
    {
        var showcase = GameObject.Find("CurrentCharacter");
        var isEndScreen = FindObjectOfType<EndGameScreen>() != null;
        
        if (showcase != null && !WonCharacter && !isEndScreen)
        {
            Player.Instance.CurrentCharacter = GameManager.Instance.Config.GameSettings.SuggestCharacter();
            showcase.GetComponent<CurrentCharacterShowcase>().UpdateCharacter();
        }
    }

    /// <summary>
    /// Sets WonCharacter so later SuggestCharacter calls keep this character, then refreshes the
    /// showcase and plays its greeting if the showcase is present.
    /// </summary>
    public void ShowNewCharacter()
    {
        WonCharacter = true;
        var showcase = GameObject.Find("CurrentCharacter");
        if (showcase != null)
        {
            showcase.GetComponent<CurrentCharacterShowcase>().UpdateCharacter();
            showcase.GetComponent<CurrentCharacterShowcase>().SpineController.Greetings();
        }
    }

    /// <summary>
    /// Opens the character found by real name and makes it current by direct assignment, so
    /// OnCharacterChange is not raised; ShowNewCharacter then displays it.
    /// </summary>
    public void AddNewCharacter(string RealName)
    {
        var NewCharacter = GameManager.Instance.Config.GameSettings.GetCharacter(RealName);
        NewCharacter.Opened = true;
        Player.Instance.CurrentCharacter = NewCharacter;
        GameManager.Instance.WonCharacter = true;
        GameManager.Instance.ShowNewCharacter();
    }

    /// <summary>
    /// Each call makes its character current, so the second one ends up selected.
    /// </summary>
    public void AddNoAdsCharacters()
    {
        GameManager.Instance.AddNewCharacter("z_pirat");
        GameManager.Instance.AddNewCharacter("z_baseballer");
    }

    /// <summary>
    /// Notifications are scheduled both when the app is paused and when it quits.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            LocalNotification.SetupNotifications();
        }
    }

    void OnApplicationQuit()
    {
        AnalyticsManager.Instance.CloseAppEvent();
        LanguageSettings.DumpUnknownStrings();
        LocalNotification.SetupNotifications();
    }

    /// <summary>
    /// Turns notifications on only when no choice is stored or ignore_setting is true; otherwise a
    /// stored false stays.
    /// </summary>
    public void CheckAndAskForNotifications(bool ignore_setting=false)
    {
        if ( !CustomPlayerPrefs.HasKey("show_notifications") || ignore_setting)
        {
            CustomPlayerPrefs.SetBool("show_notifications", true, true);
        }
        
    }

    /// <summary>
    /// Waits _checkingForNotificationsTimeout seconds, one by default, then reports notifications
    /// as enabled and stores the flag as true.
    /// </summary>
    IEnumerator CheckIfNotificationsEnabled()
    {
        yield return new WaitForSeconds(_checkingForNotificationsTimeout);

        AnalyticsManager.Instance.PushNotificationStatus(true);
        CustomPlayerPrefs.SetBool("show_notifications", true, true);
    }

    /// <summary>
    /// Switches to the sound-only snapshot without changing MusicEnabled, so the next
    /// UpdateAudioMixer call picks the snapshot from the flags again.
    /// </summary>
    public void MuteMusic()
    {
        this.Config.GameSettings.AudioMixer.FindSnapshot("Only Sound").TransitionTo(0.5f);
    }

    /// <summary>
    /// The four flag cases exclude each other, and GameMuted overrides all of them with "Mute"; for
    /// example, music off with sound on gives "Only Sound". The names must match snapshots in the
    /// mixer asset. Only the two flags are persisted, not GameMuted.
    /// </summary>
    public void UpdateAudioMixer()
    {
        string SelectedMixer = "All";
        if (MusicEnabled && SoundEnabled)
        {
            SelectedMixer = "All";
        }
        if (!MusicEnabled && SoundEnabled)
        {
            SelectedMixer = "Only Sound";
        }
        if (MusicEnabled && !SoundEnabled)
        {
            SelectedMixer = "Only Music";
        }
        if (!MusicEnabled && !SoundEnabled)
        {
            SelectedMixer = "Mute";
        }
        if (GameMuted)
        {
            SelectedMixer = "Mute";
        }

        this.Config.GameSettings.AudioMixer.FindSnapshot(SelectedMixer).TransitionTo(0.5f);
        CustomPlayerPrefs.SetBool("MusicEnabled", MusicEnabled, true);
        CustomPlayerPrefs.SetBool("SoundEnabled", SoundEnabled, true);
    }

    /// <summary>
    /// Once the double-gold battle counter reaches DoubleGoldMatches, the counter is cleared and
    /// the double-gold offer replaces the deal. With DoubleGoldMatches 5, the fifth counted battle
    /// shows it.
    /// </summary>
    public void ShowDealAfterGameEnd()
    {
        var MatchesCount = Singleton<StatisticsManager>.Instance.MatchesCount;
        if (Config.Shop.DoubleGoldBattles() >= Config.Shop.DoubleGoldMatches)
        {
            Config.Shop.ClearDoubleGoldBattles();
            DoubleGoldPopup popup = ShowPopup("DoubleGoldPopup").GetComponent<DoubleGoldPopup>();
            popup.ShowPopup();
        } else
        {
            ShowDeal();
        }
    }

    public void ShowRemoveAds()
    {
        RemoveAdsPopup popup = ShowPopup("RemoveAdsPopup").GetComponent<RemoveAdsPopup>();
        popup.ShowPopup();
    }

    /// <summary>
    /// Editor context-menu helper. It increments the real MatchesCount statistic before logging
    /// each deal's battle count and the deal that is now current.
    /// </summary>
    [ContextMenu("Test Deal")]
    public void TestDeal()
    {
        Singleton<StatisticsManager>.Instance.MatchesCount++;
        foreach(var dl in Config.Shop.Deals)
        {
            Debug.LogFormat("Deal {0}: {1}", dl.Name, dl.BattleCount());
        }
        var deal = Config.Shop.GetCurrentDeal(false);
        if (deal != null){
            Debug.LogFormat("Current Deal: {0}", deal.Name);
        }
        else
        {
            Debug.LogFormat("Current Deal: None");
        }
        
        
    }

    /// <summary>
    /// Uses the deal's own popup prefab when it has one and the generic "DealPopup" otherwise.
    /// Nothing opens when no deal is current, and a prefab without DealPopup opens without being
    /// filled.
    /// </summary>
    public void ShowDeal()
    {
        var deal = Config.Shop.GetCurrentDeal(false);

        if (deal != null)
        {
            DealPopup popup = null;
            if (deal.SpecialPopup != null)
            {
                popup = ShowPopup(deal.SpecialPopup).GetComponent<DealPopup>();
            }
            else
            {
                popup = ShowPopup("DealPopup").GetComponent<DealPopup>();
            }
            
            if (popup != null)
                popup.ShowPopup(deal);
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the maximum, so variant is 0 or 1 and each error sound
    /// plays about half the time.
    /// </summary>
    public void ShowError(string title, string message, bool allow_to_close = true, Action<bool> onCloseCallback = null)
    {
        var variant = UnityEngine.Random.Range(0, 2);
        if (variant == 1)
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effects.ErrorVariant1);
        } else
        {
            SoundManager.Instance.PlayEffect(SoundManager.Effects.ErrorVariant2);
        }

        ShowMessage(title, message, allow_to_close, onCloseCallback);
    }

    /// <summary>
    /// The "MessagePopup" prefab must exist in GameSettings.Popups, and Start must already have
    /// created Messages, before this runs.
    /// </summary>
    public void ShowMessage(string title, string message, bool allow_to_close = true, Action<bool> onCloseCallback = null)
    {
        Debug.Log(">>> Showing message");
        var popup = ShowPopup("MessagePopup").GetComponent<MessagePopup>();
        Messages.Add(popup);
        popup.ShowMessage(title, message, allow_to_close, onCloseCallback);

    }

    /// <summary>
    /// Closes from a copy so the loop stays valid even if closing a popup removes it from Messages;
    /// the list is cleared afterwards in any case.
    /// </summary>
    public void CloseMessages()
    {
        Debug.Log(">>> Closing messsages");
        var copy = new List<MessagePopup>();
        foreach(var p in Messages)
        {
            copy.Add(p);
        }

        foreach (MessagePopup p in copy)
        {
            p.ClosePopup(true);
        }

        Messages.Clear();
    }

    /// <summary>
    /// Leaves only the first entry of GameSettings.Characters open, so that list must not be empty.
    /// </summary>
    public void FirstRunInitialize()
    {
        // 1. Close all characters
        Config.GameSettings.CloseAllCharacters();
        // 2. Open only first
        Config.GameSettings.Characters[0].Opened = true;
    }

    /// <summary>
    /// Turning the showcase off also stops its random interactions and silences its animation
    /// audio; turning it on restores both.
    /// </summary>
    public void ToggleCharacterShowcase(bool isActive)
    {
        var showcase = FindObjectOfType<CurrentCharacterShowcase>();
        if (showcase != null)
        {
            showcase.DisableRandomInteraction = !isActive;
            if (showcase.SpineController != null)
            {
                showcase.SpineController.gameObject.GetComponent<AudioSource>().enabled = isActive;
                showcase.SpineController.SoundMuted = !isActive;
            }
			
        }
    }

    /// <summary>
    /// Starts the tutorial only when it was never started and at most one match has been played. It
    /// marks the tutorial as started first, so it is not offered again.
    /// </summary>
    public bool ShowTutorialIfNeed()
    {
        if (!Singleton<StatisticsManager>.Instance.TutorialStarted && Singleton<StatisticsManager>.Instance.MatchesCount <= 1)
        {
            GameManager.Instance.FirstRunInitialize();

            Debug.Log("Starting Tutorial");
            Singleton<StatisticsManager>.Instance.TutorialStarted = true;
            GameManager.Instance.StartTutorial();
            AnalyticsManager.Instance.ScreenChange("main menu", "tutorial");
            return true;
        }
        return false;
    }

    /// <summary>
    /// With initConfig false the existing BattleConfiguration is reused as is, and step goes only
    /// to the analytics event. The pregame popup is created before the scene starts loading
    /// asynchronously.
    /// </summary>
    public void StartTutorial(bool initConfig = true, int step=1)
    {
        if (initConfig)
        {
            var battleConfiguration = BattleConfiguration.Instance;
            battleConfiguration.BattleType = BattleTypeEnum.Tutorial;
            battleConfiguration.Level = Config.Levels.GetRandomLevel();
            battleConfiguration.PlayerA = this.Player.CurrentCharacter;
            battleConfiguration.PlayerB = Config.GameSettings.GetBotCharacter();
            battleConfiguration.IsTutorial = true;
        }

        GameManager.Instance.ShowPopup("PregamePopup");

        Singleton<AnalyticsManager>.Instance.TutorialStartedEvent(step);
        SceneManager.LoadSceneAsync(BattleScene);
    }

    /// <summary>
    /// The only shown path that raises OnCharacterChange.
    /// </summary>
    public void SetCurrentCharacter(CharacterData config)
    {
        this.Player.CurrentCharacter = config;
        OnCharacterChange.Invoke(config);
    }

    /// <summary>
    /// Both overloads increment the opened-chest counter before opening the popup and set the chest
    /// before CreateChestItems builds its items.
    /// </summary>
    public GameObject ShowChestPopup(ChestConfiguration chest, string chest_place="menu")
    {
        Singleton<PlayerRewardManager>.Instance.IncChestOpenedNumber();

        var popup = ShowPopup("ChestPopup");
        ChestPopup chestPopup = popup.GetComponent<ChestPopup>();
        chestPopup.ChestConfiguration = chest;
        chestPopup.CreateChestItems();
        chestPopup.Place = chest_place;

        return popup;
    }

    /// <summary>
    /// Looks the chest up by name in the chest settings; the default empty name is passed through
    /// unchanged.
    /// </summary>
    public GameObject ShowChestPopup(string chest_name="", string chest_place="menu")
    {
        Singleton<PlayerRewardManager>.Instance.IncChestOpenedNumber();

        var popup = ShowPopup("ChestPopup");
        ChestPopup chestPopup = popup.GetComponent<ChestPopup>();
        chestPopup.ChestConfiguration = GameManager.Instance.Config.ChestAndDaily.GetChest(chest_name);
        chestPopup.CreateChestItems();
        chestPopup.Place = chest_place;

        return popup;
    }

    public GameObject ShowBoostChestPopup(GameObject BonusContainer)
    {
        var popup = ShowPopup("BoostChestPopup");
        popup.GetComponent<BoostChestPopup>().BonusContainer = BonusContainer;
        return popup;
    }

    [ContextMenu("Test Daily")]
    public GameObject ShowDailyPopup()
    {
        return ShowPopup("DailyPopupNew");
    }

    /// <summary>
    /// Stores the current screen name so ShowDiamondMembershipSubscriptionPopup can tell whether
    /// the screen has changed; like CurrentScreen, it needs a Menu in the scene.
    /// </summary>
    public static void RefreshOldCurrentScreen()
    {
        OldCurrentScreen = CurrentScreen;
    }

    /// <summary>
    /// Null until the callback in AndroidRequestIdentifierAsync runs.
    /// </summary>
    protected string AdvertisingIdentifier;
    public string AdvertisingID
    {
        get { return AdvertisingIdentifier; }
    }

    /// <summary>
    /// The identifier arrives asynchronously, so AdvertisingID read soon after Awake may still be
    /// null.
    /// </summary>
    void AndroidRequestIdentifierAsync()
    {
        Application.RequestAdvertisingIdentifierAsync(
            (string advertisingId, bool trackingEnabled, string error) =>
            {
                AdvertisingIdentifier = advertisingId;

                Debug.Log("advertisingId " + advertisingId + " "
                    + trackingEnabled + " " + error);
            }
        );
    }
    /// <summary>
    /// Returns the identifier from DeviceStorage when one is there. Otherwise it copies an older
    /// value from CustomPlayerPrefs into DeviceStorage, or stores the hardware identifier, using a
    /// new GUID when that reads "n/a". After the first read the stored value is returned, so the ID
    /// stays stable.
    /// </summary>
    public string DeviceID
    {
        get
        {
            if (App.DeviceStorage.GetString("device_id", string.Empty).Length > 0)
            {
                return App.DeviceStorage.GetString("device_id", string.Empty);
            } else
            {
                if (CustomPlayerPrefs.GetString("device_id").Length > 0)
                {
                    App.DeviceStorage.SetString("device_id", CustomPlayerPrefs.GetString("device_id"));
                    return App.DeviceStorage.GetString("device_id", string.Empty);
                } else
                {
                    string hardwareId = SystemInfo.deviceUniqueIdentifier;
                    string deviceId = (("n/a" == hardwareId) ? System.Guid.NewGuid().ToString() : hardwareId);
                    App.DeviceStorage.SetString("device_id", deviceId);
                    return App.DeviceStorage.GetString("device_id", string.Empty);
                }
                
            }
        }
    }

    /// <summary>
    /// Only marks the push token as unavailable.
    /// </summary>
    private void RegisterPushToken()
    {
        PushTokenAvailable = false;
    }

    bool PushTokenAvailable;
    public string PushToken;
    void Update()
    {
    }

    /// <summary>
    /// Unless forced, nothing opens when the screen is unchanged since the last request and is not
    /// the main menu. The old screen is refreshed before the subscription check, so even a request
    /// from a subscriber counts. An open subscription popup is returned instead of a second one,
    /// and the prefab name is the base name followed by RSManager's VIPScreenType.
    /// </summary>
    public GameObject ShowDiamondMembershipSubscriptionPopup(string PlaceOfAd, bool force=false)
    {
        if (!force && OldCurrentScreen == CurrentScreen && CurrentScreen.IndexOf("MainMenuScreen") == -1)
        {
            return null;
        }


        RefreshOldCurrentScreen();

        if (Singleton<StatisticsManager>.Instance.IsDiamondMembershipSubscribed)
        {
            return null;
        }

        var subscribe = FindObjectOfType<SubscriptionPopup>();
        if (subscribe != null)
        {
            return subscribe.gameObject;
        }

        var popup = ShowPopup(DiamondMembershipSubscriptionPopupStaticName + RSManager.Instance.VIPScreenType);
        popup.GetComponent<SubscriptionPopup>().PlaceOfAd = PlaceOfAd;
        Singleton<AnalyticsManager>.Instance.ShowVIPScreenEvent(PlaceOfAd);
        return popup;
    }

    // Utilities
    public bool IsPersistPopup(string name)
    {
        // Uses the same name lookup as ShowPopup, but creates nothing.
        foreach (var item in Config.GameSettings.Popups)
        {
            if  (item.name == name) return true;
        }
        return false;
    }

    /// <summary>
    /// Instantiates the first prefab in GameSettings.Popups whose name equals the argument and
    /// returns null when none does, so callers that chain GetComponent need the name to exist.
    /// </summary>
    public GameObject ShowPopup(string name)
    {
        foreach (var item in Config.GameSettings.Popups)
        {
            if  (item.name == name)
            {
                return Instantiate(item);
            }
        }

        return null;
    }

    public GameObject ShowPopup(GameObject prefab)
    {
        return Instantiate(prefab);
    }

    /// <summary>
    /// Shows the next one-time announcer not yet seen in this game version, the new character
    /// before the new mode, and marks it as seen; a new version makes both due again.
    /// </summary>
    public void TryToShowAnnouncerPopup()
    {
        if (AnnouncerData.LastGameVersion != Application.version)
        {
            AnnouncerData.Reset();
            AnnouncerData.LastGameVersion = Application.version;
        }

        // The else-if lets one call show at most one announcer; the new-mode announcer waits for
        // the next call.
        if (!AnnouncerData.IsCharacterAnnouncerShowed)
        {
            AnnouncerData.IsCharacterAnnouncerShowed = true;
            ShowPopup("NewCharacterAnnouncerPopup");
        }
        else if (!AnnouncerData.IsNewModeAnnouncerShowed)
        {
            AnnouncerData.IsNewModeAnnouncerShowed = true;
            ShowPopup("NewModeAnnouncerPopup");
        }
    }

    /// <summary>
    /// BattleType is set from SelectedGameType before the switch, so every branch and MatchConfig
    /// see the new type. Types with no case, such as Tutorial or Boxes, only change that value.
    /// </summary>
    public void StartGame()
    {
        WonCharacter = false;
        var battleConfiguration = BattleConfiguration.Instance;
        battleConfiguration.BattleType = SelectedGameType;
        switch (SelectedGameType)
        {
            case BattleTypeEnum.Battle:
                battleConfiguration.Level = Config.Levels.GetRandomLevel();
                battleConfiguration.PlayerA = this.Player.CurrentCharacter;
                battleConfiguration.PlayerB = Config.GameSettings.GetBotCharacter();
                battleConfiguration.IsTutorial = false;
                Singleton<AnalyticsManager>.Instance.GameStartEvent(new GameStartEventParams {Character = battleConfiguration.PlayerA.Name, GameType = battleConfiguration.BattleType});
                GameManager.Instance.ShowPopup("PregamePopup");
                SceneManager.LoadSceneAsync(BattleScene);
                break;
            case BattleTypeEnum.Tournament:
                // Plays the tournament already held in BattleConfiguration.Tournament, which must
                // be set beforehand; StartTournament resets it.
                StartTournament();
                break;
            case BattleTypeEnum.OnlinePVP:
                battleConfiguration.Level = Config.Levels.GetRandomLevel();
                battleConfiguration.PlayerA = this.Player.CurrentCharacter;
                battleConfiguration.PlayerB = Config.GameSettings.GetBotCharacter();
                battleConfiguration.IsTutorial = false;

                // Online play fills in the configuration but loads no scene here; the search popup
                // takes over.
                var popup = GameManager.Instance.ShowPopup("MultiplayerSearchPopup").GetComponent<MultiplayerSearchPopup>();
                popup.ShowPopup();
                
                break;
            case BattleTypeEnum.Ducks:
                BattleConfiguration.Instance.BattleType = BattleTypeEnum.Ducks;
                // The ducks level comes from the loaded DucksConfiguration's LevelName, and
                // PlayerB stays null.
                BattleConfiguration.Instance.Ducks = Resources.Load<DucksConfiguration>("Ducks/DucksGame");
                BattleConfiguration.Instance.Level = Config.Levels.GetLevel(BattleConfiguration.Instance.Ducks.LevelName);
                BattleConfiguration.Instance.PlayerA = this.Player.CurrentCharacter;
                BattleConfiguration.Instance.IsTutorial = false;
                BattleConfiguration.Instance.PlayerB = null;
                Singleton<AnalyticsManager>.Instance.GameStartEvent(new GameStartEventParams {Character = battleConfiguration.PlayerA.Name, GameType = battleConfiguration.BattleType});
                SceneManager.LoadSceneAsync(DucksScene);
                break;
            // The boss is the one the menu's boss widget picked; its match comes from the boss
            // settings.
            case BattleTypeEnum.BossBattle:
                battleConfiguration.Level = Config.Levels.GetRandomLevel();
                battleConfiguration.PlayerA = this.Player.CurrentCharacter;
                // CurrentBossCharacterID indexes GameSettings.Characters, so it must be in range.
                battleConfiguration.PlayerB = Config.GameSettings.Characters[BossBattleStatisticsManager.CurrentBossCharacterID];
                battleConfiguration.IsTutorial = false;
                // Stored for MatchConfig, which returns it while the battle type is BossBattle.
                _matchConfig = Config.BossBattleSettings.GetMatchConfig();
                Singleton<AnalyticsManager>.Instance.GameStartEvent(new GameStartEventParams {Character = battleConfiguration.PlayerA.Name, GameType = battleConfiguration.BattleType});
                GameManager.Instance.ShowPopup("PregamePopup");
                SceneManager.LoadSceneAsync(BattleScene);
                break;
        }
    }
    /// <summary>
    /// A saved tournament is loaded with its own player character; a new one is reset and takes the
    /// player's current character. PlayerA follows the tournament, not the current selection. No
    /// scene is loaded here; the tournament pregame popup follows.
    /// </summary>
    public void StartTournament(TournamentConfiguration tournament, bool saved = false)
    {
        var battleConfiguration = BattleConfiguration.Instance;
        battleConfiguration.BattleType = BattleTypeEnum.Tournament;
        battleConfiguration.Level = Config.Levels.GetRandomLevel();
        battleConfiguration.Tournament = tournament;
        if ( saved){
            battleConfiguration.Tournament.Load();
            Debug.Log(battleConfiguration.Tournament.Name);
            Debug.Log(battleConfiguration.Tournament.CurrentOpponent.Character.Name);
            Debug.Log(battleConfiguration.Tournament.CurrentOpponentIndex);
            Debug.Log(battleConfiguration.Tournament.PlayerCharacter.Name);
        }
        else
        {
            battleConfiguration.Tournament.ResetTournament();
            battleConfiguration.Tournament.PlayerCharacter = this.Player.CurrentCharacter;
        }
        battleConfiguration.PlayerA = battleConfiguration.Tournament.PlayerCharacter;
        battleConfiguration.PlayerB = battleConfiguration.Tournament.CurrentOpponent.Character;
        battleConfiguration.IsTutorial = false;
        Singleton<AnalyticsManager>.Instance.GameStartEvent(new GameStartEventParams {Character = battleConfiguration.PlayerA.Name, GameType = battleConfiguration.BattleType});
        GameManager.Instance.ShowPopup("TournamentPregamePopup");
    }

    public void StartTournament()
    {
        StartTournament(BattleConfiguration.Instance.Tournament);
    }

    /// <summary>
    /// Does nothing when no saved tournament exists.
    /// </summary>
    public void ResumeTournament()
    {
        var savedTournament = Config.GameSettings.GetSavedTournament();
        if (savedTournament != null)
        {
            StartTournament(savedTournament, true);
        }
    }

    /// <summary>
    /// Unlike StartTournament, this sets PlayerA to the player's current character; the opponent is
    /// the tournament's current one.
    /// </summary>
    public void ContinueTournament()
    {
        BattleConfiguration.Instance.Level = Config.Levels.GetRandomLevel();
        BattleConfiguration.Instance.PlayerA = this.Player.CurrentCharacter;
        BattleConfiguration.Instance.PlayerB = BattleConfiguration.Instance.Tournament.CurrentOpponent.Character;
        GameManager.Instance.ShowPopup("TournamentPregamePopup");
    }

    public void ClearSavedTournament()
    {
        var savedTournament = Config.GameSettings.GetSavedTournament();
        if (savedTournament != null)
        {
            savedTournament.ClearSave();
        }
    }

    /// <summary>
    /// Boxes sets no PlayerB and sends no game-start analytics event, unlike the branches of
    /// StartGame.
    /// </summary>
    public void StartBoxes()
    {
        WonCharacter = false;
        var battleConfiguration = BattleConfiguration.Instance;
        battleConfiguration.BattleType = BattleTypeEnum.Boxes;
        battleConfiguration.Level = Config.Levels.GetRandomLevel();
        battleConfiguration.PlayerA = this.Player.CurrentCharacter;
        battleConfiguration.IsTutorial = false;
        SceneManager.LoadSceneAsync(BoxesScene);
    }

    public void OnDestroy()
    {
    }

    /// <summary>
    /// Clears both the persisted FirstSessionRun flag and the in-memory FirstRun field, then resets
    /// RSManager state.
    /// </summary>
    public  void ResetStatistics()
    {
        FirstSessionRun = false;
        FirstRun = false;
        Singleton<RSManager>.Instance.ResetState();
    }

    /// <summary>
    /// Read in Start by both setAppsFlyerKey and init.
    /// </summary>
    public static string APPSFLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
}
