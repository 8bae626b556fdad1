/*
 * Debug screen controller that connects Unity UI controls to the game's singletons for manual
 * testing. Start fills the level dropdown and both character dropdowns from the settings lists and
 * shows the current custom host. StartGame and StartTutorial later read the selected option text
 * back through InitGameWithOptions into the shared BattleConfiguration before a battle begins. The
 * other buttons act directly on shared state: gold, wins, daily and chest timers, progress reset,
 * ads through GameAdManager, local notifications, scene loads, and cohort or daily-mission
 * overrides.
 */
using System;
using System.Collections.Generic;
using EasyMobile;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class DebugMenuManager : MonoBehaviour
{
    /// <summary>
    /// Scene name loaded by RandomStart and StartGame, editable in the Inspector.
    /// </summary>
    public string BattleScene = "BattleScene";

    public Text LastStatus;

    public LevelsSettings LevelsSettings;
    public GameSettings GameSettings;

    public Dropdown LevelDropdown;
    public Dropdown PlayerADropdown;
    public Dropdown PlayerBDropdown;

    public InputField CohortTestingDebugValueInput;

    /// <summary>
    /// Holds the BattleConfiguration singleton that was last filled by RandomStart or
    /// InitGameWithOptions.
    /// </summary>
    private BattleConfiguration _config;
    void Start()
    {
        // Replaces any Inspector-assigned GameSettings with the running game's config before the
        // character dropdowns are built from it. This keeps the names shown in line with the
        // lookup in InitGameWithOptions. LevelsSettings is not replaced and still comes from the
        // Inspector.
        GameSettings = GameManager.Instance.Config.GameSettings;
        AddLevelOptions(LevelDropdown);
        AddCharacterOptions(PlayerADropdown);
        AddCharacterOptions(PlayerBDropdown);

        // Shows the host currently stored on GameManager, so EnableCustomHost starts from that
        // value.
        CustomHostInputField.text = GameManager.Instance.CustomHost;
    }

    public void OpenAllCharacters()
    {
        GameManager.Instance.Config.GameSettings.OpenAllCharacters();
    }

    /// <summary>
    /// Positive values go to AddGold; zero and negative values remove their size through RemoveGold.
    /// </summary>
    public void ChangeGold(int value)
    {
        if (value > 0)
        {
            Player.Instance.AddGold(value, true);
        }
        else
        {
            Player.Instance.RemoveGold(-value);
        }
    }
    
    public void TestFBShare() {
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    public void ResetDaily()
    {
        GameManager.Instance.Config.ChestAndDaily.Daily.ResetDaily();
        GameManager.Instance.Config.ChestAndDaily.Daily.ResetDailyUnlockNextDay();
    }

    public void ResetChestsTimer()
    {
        GameManager.Instance.Config.ChestAndDaily.ResetChests();
        GameManager.Instance.Config.ChestAndDaily.UnlockBoostChests();
    }

    public void ClearProgress()
    {
        // Every character is locked again, and its offer, super gift, ad-watch and invite counters
        // are cleared. These steps run before the player, chest, daily and statistics resets.
        foreach (var characterData in GameManager.Instance.Config.GameSettings.Characters)
        {
            characterData.Opened = false;
            characterData.ClearOffer();
            characterData.ClearSuperGift();
            characterData.AdsWatched = 0;
            characterData.FriendsInvited = 0;
        }
        
        Player.Instance.ClearProgress();
        ResetChestsTimer();
        ResetDaily();
        StatisticsManager.Instance.ResetStatistics();
        GameManager.Instance.ResetStatistics();
        PlayerRewardManager.Instance.ResetStatistics();
        // Saving comes last, after every reset above has been applied.
        CustomPlayerPrefs.Save();
    }

    public void StartTutorial()
    {
        // Level and players come from the dropdowns first. The tutorial flags are then set on the
        // same BattleConfiguration instance.
        InitGameWithOptions();

        BattleConfiguration config = BattleConfiguration.Instance;
        config.BattleType = BattleTypeEnum.Tutorial;
        config.IsTutorial = true;

        bool initConfig = false;

        GameManager.Instance.StartTutorial(initConfig, 1);
    }

    private void AddLevelOptions(Dropdown dropdown)
    {
        // Old options are cleared so repeated calls do not duplicate entries. Option order follows
        // LevelsSettings.Levels, and each option's text is the level name that InitGameWithOptions
        // later passes to GetLevel.
        dropdown.ClearOptions();
        
        List<string> list = new List<string>();

        foreach (var level in LevelsSettings.Levels)
        {
            list.Add(level.Name);
        }
        
        dropdown.AddOptions(list);
    }
    private void AddCharacterOptions(Dropdown dropdown)
    {
        // Built the same way as the level list, from GameSettings.Characters, which Start has
        // already taken from the running config.
        dropdown.ClearOptions();
        
        List<string> list = new List<string>();

        foreach (var character in GameSettings.Characters)
        {
            list.Add(character.Name);
        }
        
        dropdown.AddOptions(list);
    }

    public void RandomStart()
    {
        // Unlike StartGame, this ignores the dropdown selections. The level and each player are
        // drawn by separate calls to the settings' random getters.
        _config = BattleConfiguration.Instance;
        _config.Level = this.LevelsSettings.GetRandomLevel();
        _config.PlayerA = this.GameSettings.GetRandomCharacter();
        _config.PlayerB = this.GameSettings.GetRandomCharacter();
            
        SceneManager.LoadScene(BattleScene);
    }

    public void ValidateIronSource()
    {
        IronSource.Agent.validateIntegration();
    }

    public void PreloadAds()
    {
    }

    public void ShowVideoAd()
    {
        // Status text is set before the request, and the callback overwrites it with the outcome.
        // If GameAdManager is already showing a rewarded ad, the request returns without calling
        // back and this text stays.
        LastStatus.text = "Loading AD";
        GameAdManager.ShowVideoForReward(success =>     
            {
                if (success)
                {
                    LastStatus.text = "AD finished successfully";
                }
                else
                {
                    LastStatus.text = "AD is not finished or loaded";
                }
            },
            AdLocation.Settings, "debug", null);
    }

    public void ResetWin()
    {
        PlayerRewardManager.Instance.ResetWins();
        // Clears the wins tracked by the reward manager and the statistics counter together.
        StatisticsManager.Instance.WinsCount = 0;
    }
    
    public void AddWin()
    {
        StatisticsManager.Instance.WinsCount++;
    }

    public void ShowInterstitialVideoAd()
    {
        // The outcome arrives through the callback. It is true after the interstitial reward
        // event, and false at once when no interstitial is ready.
        LastStatus.text = "Loading Interstitial AD";
        GameAdManager.ShowInterstitial(success => 
            {
            if (success)
                {
                    LastStatus.text = "Interstitial finished";
                }
                else
                {
                    LastStatus.text = "Interstitial failed";
                }

            }
            , AdLocation.Settings
            , "debug"
            );
    }

    public void ShowNotification()
    {
        var notification = new NotificationContent();
        notification.title = "Test title";
        notification.body = "Test body";
        notification.categoryId = "chest";
        // A zero delay makes the notification fire right away. ScheduleNotification uses the same
        // content with a 10-second delay.
        TimeSpan delay = new TimeSpan(0, 0, 0);
        Notifications.ScheduleLocalNotification(delay, notification);
    }

    public void ScheduleNotification()
    {
        var notification = new NotificationContent();
        notification.title = "Test title";
        notification.body = "Test body";
        notification.categoryId = "chest";
        TimeSpan delay = new TimeSpan(0, 0, 10);
        Notifications.ScheduleLocalNotification(delay, notification);
    }

    protected void InitGameWithOptions()
    {
        _config = BattleConfiguration.Instance;

        // Each dropdown's selected index picks its option text, which is then looked up by name.
        // This matches because Start built the options from the same level and character lists.
        // For example, selecting index 2 in LevelDropdown passes the third level's name to
        // GetLevel.
        _config.Level = this.LevelsSettings.GetLevel(LevelDropdown.options[LevelDropdown.value].text);
        _config.PlayerA = this.GameSettings.GetCharacter(PlayerADropdown.options[PlayerADropdown.value].text);
        _config.PlayerB = this.GameSettings.GetCharacter(PlayerBDropdown.options[PlayerBDropdown.value].text);
    }
    public void StartGame()
    {
        InitGameWithOptions();
        SceneManager.LoadScene(BattleScene);
    }

    public void RagdollDebug()
    {
        SceneManager.LoadScene("Test_Collision");
    }

    public void ReturnToMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void DebugSubscription()
    {
        SceneManager.LoadScene("DebugSubscriptionMenu");
    }

    public void TestCrash()
    {
        Crashlytics.Crash();
        Crashlytics.ThrowNonFatal();
    }

    public void SmartBot()
    {
        GameManager.Instance.SmartBot = true;
    }

    public InputField CustomHostInputField;
    public void EnableCustomHost()
    {
        // Whatever text is in the field, including empty text, is stored as the custom host.
        GameManager.Instance.CustomHost = CustomHostInputField.text;
    }

    public void OnSetCohortValueButton()
    {
        // Int32.Parse throws on empty or non-numeric text, and in that case the cohort value is
        // not changed.
        StatisticsManager.Instance.CohortTestingDebugValue = Int32.Parse(CohortTestingDebugValueInput.text);
    }

    public void OnAllDailyMissions()
    {
        // The all-missions flag is set before the daily parameters are reset, so the reset runs
        // with it already on.
        GameManager.Instance.IsGenerateAllDailyMissionsPack = true;
        PlayerRewardManager.Instance.ResetDailyParameters(true);
    }

    public void OnShortDailyMissionsRotatorButton()
    {
        // Moves the next daily rotation to one minute from now, in local time.
        PlayerRewardManager.Instance.DailyRotation = DateTime.Now + new TimeSpan(0, 1, 0);
    }
}
