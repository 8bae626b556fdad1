/*
 * Runs the main menu. On Start it may show a VIP subscription offer for a first session or a first
 * run, clears both flags, and then MainMenuInit decides what appears on entry. Coming back from a
 * battle leads to offers, an interstitial or rewarded video, and the end-game screen. A fresh
 * entry goes through the tutorial, daily missions, character offer and announcer popups in
 * priority order. RefreshButtons syncs the membership, no-ads and daily mission buttons with
 * stored purchase state, and it runs on Start, enable, focus, reward gains and mission claims.
 */
using System;
using EasyMobile;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MainMenuScreen : SimpleMenu<MainMenuScreen>
{
    public bool CharacterSuggested;

    public GameObject DiamondMembershipButton;
    
    public GameObject DailyMissionButton;
    public GameObject DailyMissionMark;

    /// <summary>
    /// Cached by InitNoAdsScreen; null means the object has not yet been looked up and registered
    /// with NoAdsScreen.
    /// </summary>
    protected GameObject CurrentPlayer;
    protected GameObject PersistentScreen;

    /// <summary>
    /// Set once TryShowDailyMissionPopup has opened daily missions, so that method opens them at
    /// most once per instance.
    /// </summary>
    protected bool IsShowedDailyMissionsPopupByTry;

    public void OnApplicationFocus()
    {
        RefreshButtons();
    }
    
    private void Start()
    {
        Singleton<PlayerRewardManager>.Instance.ResetDailyParameters(false);
        
        // Keeps the daily mission mark and the membership button current whenever a player reward
        // increases.
        Singleton<PlayerRewardManager>.Instance.OnPlayerRewardIncreased.AddListener(() =>
        {
            RefreshButtons();
        });
        
        bool deferred = false;
        // Only one VIP path runs: the first-session popup when this is the first session,
        // otherwise the app-start popup on a first run, and each also needs its config switch
        // enabled.
        if (Singleton<GameManager>.Instance.FirstSessionRun)
        {
            if (Singleton<RSManager>.Instance.VIPScreenFirstStart && 
                Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledFirstSessionVIP)
            {
                if (Singleton<GameManager>.Instance.ShowDiamondMembershipSubscriptionPopup("first session", false) != null)
                {
                    deferred = true;
                }
            }
        }
        else if (Singleton<GameManager>.Instance.FirstRun &&
            Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledAppStartVIP)
        {
            if (Singleton<GameManager>.Instance.ShowDiamondMembershipSubscriptionPopup("start app", false) != null)
            {
                deferred = true;
            }
        }

        // Both flags are cleared whether or not a popup was shown; SplashScreen.Start also clears
        // FirstRun, so if it runs first the app-start branch here is skipped.
        Singleton<GameManager>.Instance.FirstRun = false;
        Singleton<GameManager>.Instance.FirstSessionRun = false;

        MainMenuInit();
        
        GameAdManager.RemoveBanner();

        RefreshButtons();
    }

    /// <summary>
    /// Opens daily missions only while the current tier is unclaimed and this has not fired before.
    /// It returns true and sets the flag even when OnDailyMissionsPressed finds a popup already
    /// open and opens nothing. A false result lets callers fall back to the character offer.
    /// </summary>
    public bool TryShowDailyMissionPopup()
    {
        if (!Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier().IsClaimed
        && !IsShowedDailyMissionsPopupByTry)
        {
            OnDailyMissionsPressed();
            IsShowedDailyMissionsPopupByTry = true;
            return true;
        }

        return false;
    }


    /// <summary>
    /// Passing false stops the showcase character's random interactions and mutes its animation
    /// sound; nothing happens without an object named CurrentCharacter carrying a showcase
    /// component.
    /// </summary>
    public void ToggleCharacterShowcase(bool isActive)
    {
        GameObject currentCharacter = GameObject.Find("CurrentCharacter");

        if (currentCharacter != null)
        {
            CurrentCharacterShowcase showcase = currentCharacter.GetComponent<CurrentCharacterShowcase>();

            if (showcase != null)
            {
                showcase.DisableRandomInteraction = !isActive;
                showcase.SpineController.SoundMuted = !isActive;
            }
        }
    }

    public void AfterEndGameScreen()
    {
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
        Singleton<GameManager>.Instance.Config.Shop.IncreaseBattleCount();
        Singleton<GameManager>.Instance.ShowDealAfterGameEnd();

        TryToShowOfferAfterEndBattle();
    }

    /// <summary>
    /// CanShowInterstitialAd decides by placement whether any ad runs. An interstitial is shown
    /// when IsShowedReward is set, otherwise a rewarded video, and either callback handles reached
    /// rewards whether or not the ad succeeded.
    /// </summary>
    public void ShowInterstitialAfterBattle()
    {
        string placement = "after_battle";

        if (Singleton<BattleConfiguration>.Instance.PlayerWon && Singleton<BattleConfiguration>.Instance.IsTutorial)
        {
            placement = "after_tutorial";
        }

        if (Singleton<BattleConfiguration>.Instance.PlayerWon)
        {
            placement = "after_battle_won";
        }

        if (Singleton<GameManager>.Instance.CanShowInterstitialAd(placement))
        {
            if (Singleton<StatisticsManager>.Instance.IsShowedReward)
            {
                GameAdManager.ShowInterstitial((bool isSuccess) =>
                {
                    Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
                }, AdLocation.LevelComplete, "battle exit");
            }
            else
            {
                GameAdManager.ShowVideoForReward((bool isSuccess) =>
                {
                    Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
                }, AdLocation.LevelComplete, "battle exit reward", null);
            }
        }
    }

    /// <summary>
    /// A return from a battle, ended or left, resets GameLeft and goes to ads. Otherwise the
    /// tutorial takes priority, then daily missions, then the character offer, and the announcer
    /// runs whenever no tutorial was shown. Afterwards the end-game screen and the membership
    /// reward popup may open, and held HTTP requests are resent.
    /// </summary>
    public void MainMenuInit()
    {
        // Seeds Unity's random generator from the current millisecond, a value from 0 to 999.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();

        if (Singleton<BattleConfiguration>.Instance.GameEnded || Singleton<BattleConfiguration>.Instance.GameLeft)
        {
            // Only a left battle tries offers here; an ended battle shows the end-game screen
            // below instead.
            if (Singleton<BattleConfiguration>.Instance.GameLeft)
            {
                TryToShowOfferAfterEndBattle();
            }

            Singleton<BattleConfiguration>.Instance.GameLeft = false;

            ShowInterstitialAfterBattle();
        }
        else
        {
            bool tutorialIsShowed = Singleton<GameManager>.Instance.ShowTutorialIfNeed();

            if (!tutorialIsShowed)
            {
                bool dailyMissionIsShowed = Menu<MainMenuScreen>.Instance.TryShowDailyMissionPopup();

                if (!dailyMissionIsShowed)
                {
                    Menu<MainMenuScreen>.Instance.TryShowCharacterOfferPopup();
                }

                Singleton<GameManager>.Instance.TryToShowAnnouncerPopup();
            }
            
            Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
        }

        // GameEnded is cleared right after the end-game screen opens, so that screen appears once
        // per battle.
        if (Singleton<BattleConfiguration>.Instance.GameEnded)
        {
            Debug.Log("Showing EndGame");

            if (Singleton<BattleConfiguration>.Instance.IsTutorial)
            {
                Singleton<GameManager>.Instance.CheckAndAskForNotifications(true);

                Singleton<AnalyticsManager>.Instance.ScreenChange("tutorial", "endgame");
            }
            else
            {
                Singleton<AnalyticsManager>.Instance.ScreenChange("battle", "endgame");
            }

            EndGameScreen.Show();

            Singleton<BattleConfiguration>.Instance.GameEnded = false;
        }

        // The membership reward popup opens on every menu entry until StatisticsManager records
        // those coins as claimed.
        if (!Singleton<StatisticsManager>.Instance.IsClaimCoinsByDiamondMembership)
        {
            Singleton<GameManager>.Instance.ShowPopup("MembershipRewardPopup");
        }

        Singleton<HTTPSender>.Instance.ResendAll();
    }

    /// <summary>
    /// Updates the membership expiry first so the subscription check reads current state. Either a
    /// no-ads purchase or an active subscription hides the no-ads banner; with neither, AdsRemoved
    /// is reset to false. The daily mission button hides once the current tier is claimed;
    /// otherwise it shows, marked when a mission is complete but unclaimed.
    /// </summary>
    public void RefreshButtons()
    {
        Singleton<StatisticsManager>.Instance.UpdateDiamondMembershipExpiredDate();

        if (Singleton<StatisticsManager>.Instance.IsNoAdsPurchased)
        {
            Singleton<GameManager>.Instance.ToggleNoAdsBanner(false);
        }

        if (Singleton<StatisticsManager>.Instance.IsDiamondMembershipSubscribed)
        {
            DiamondMembershipButton.SetActive(false);
            Singleton<GameManager>.Instance.ToggleNoAdsBanner(false);
        }
        else
        {
            if (!Singleton<StatisticsManager>.Instance.IsNoAdsPurchased)
            {
                Singleton<StatisticsManager>.Instance.AdsRemoved = false;
            }
        }

        if (Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier().IsClaimed)
        {
            DailyMissionButton.SetActive(false);
        }
        else
        {
            DailyMissionButton.SetActive(true);
            DailyMissionMark.SetActive(Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier()
                .IsHasCompletedButNotClaimed());
        }
    }

    /// <summary>
    /// Adds the showcase character and the persistent screen to NoAdsScreen.DisabledObjects once
    /// each, so the no-ads screen hides them while open. Both must exist in the scene, because
    /// .gameObject is read straight from each find result.
    /// </summary>
    protected void InitNoAdsScreen()
    {
        if (CurrentPlayer == null)
        {
            CurrentPlayer = FindObjectOfType<CurrentCharacterShowcase>().gameObject;

            if (!NoAdsScreen.DisabledObjects.Contains(CurrentPlayer))
            {
                NoAdsScreen.DisabledObjects.Add(CurrentPlayer);
            }
        }

        if (PersistentScreen == null)
        {
            PersistentScreen = FindObjectOfType<global::PersistentScreen>().gameObject;

            if (!NoAdsScreen.DisabledObjects.Contains(PersistentScreen))
            {
                NoAdsScreen.DisabledObjects.Add(PersistentScreen);
            }
        }
    }

    /// <summary>
    /// The character offer comes first; daily missions are tried only if it did not show and the
    /// current tier has a completed but unclaimed mission.
    /// </summary>
    private void TryToShowOfferAfterEndBattle()
    {
        bool isCharacterPopupShowed = TryShowCharacterOfferPopup();
        
        if (!isCharacterPopupShowed && 
            !Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier().IsClaimed &&
            Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier().IsHasCompletedButNotClaimed()
            )
        {
            TryShowDailyMissionPopup();
        }
    }

    /// <summary>
    /// Each time the menu becomes active it refreshes buttons, reseeds random, redraws the showcase
    /// character and stops any looped sound.
    /// </summary>
    private void OnEnable()
    {
        RefreshButtons();
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);

        GameObject currentCharacter = GameObject.Find("CurrentCharacter");

        if (currentCharacter != null)
        {
            CurrentCharacterShowcase currentCharacterShowcase = currentCharacter.GetComponent<CurrentCharacterShowcase>();

            if (currentCharacterShowcase != null)
                currentCharacterShowcase.UpdateCharacter(false);
        }

        Singleton<SoundManager>.Instance.StopLoopedSound();
    }

    public Player GetPlayer()
    {
        Debug.Log("Getting Player");

        return Singleton<Player>.Instance;
    }

    private GameManager GetGame()
    {
        Debug.Log("Getting Game");

        return Singleton<GameManager>.Instance;
    }

    public void OnSettingsPressed()
    {
        SettingsScreen.Show();
    }

    /// <summary>
    /// Registers the objects to hide before NoAdsScreen.Show turns them off.
    /// </summary>
    public void OnNoAdsPressed()
    {
        InitNoAdsScreen();

        NoAdsScreen noAds = Menu<NoAdsScreen>.Instance;
        NoAdsScreen.Show();
    }

    public void OnPlayerRewardsPressed()
    {
        PlayerRewardsScreen.Show();
    }
    
    public void OnDiamondMembershipPressed()
    {
        Singleton<GameManager>.Instance.ShowDiamondMembershipSubscriptionPopup("main menu icon", false);
    }

    /// <summary>
    /// Returns early when a daily quests popup already exists, so repeated presses never stack
    /// popups; claiming a reward refreshes the buttons.
    /// </summary>
    public void OnDailyMissionsPressed()
    {
        DailyQuestsPopup existingPopup = FindObjectOfType<DailyQuestsPopup>();

        if (existingPopup != null)
        {
            return;
        }

        GameObject popupGO = Singleton<GameManager>.Instance.ShowPopup("DailyQuestsPopup");

        DailyQuestsPopup popup = popupGO.GetComponent<DailyQuestsPopup>();

        popup.OnClaimReward.AddListener(() =>
        {
            RefreshButtons();
        });
    }

    /// <summary>
    /// Shows the character offer only after at least three matches and while
    /// OfferCharacterPopup.IsActual holds; for example, MatchesCount 2 returns false without
    /// showing anything.
    /// </summary>
    public bool TryShowCharacterOfferPopup()
    {
        if (Singleton<StatisticsManager>.Instance.MatchesCount < 3 || !OfferCharacterPopup.IsActual())
        {
            return false;
        }
        
        Singleton<GameManager>.Instance.ShowPopup("OfferCharacterPopup");

        return true;
    }

    /// <summary>
    /// Back on the main menu quits the application.
    /// </summary>
    public override void OnBackPressed()
    {
        Application.Quit();
    }
}
