/*
 * Drives the post-battle results screen: it picks the win or lose presentation, computes the gold
 * reward and updates win, loss, match, tournament and boss statistics. It then offers chest,
 * double-gold or tournament options. OnEnable calls ShowEndPopup for most battle types, for Ducks
 * only once the game has ended, and never for Boxes. ShowEndPopup stores the reward in _goldValue,
 * then EnableButtons picks which buttons appear by battle type. Rewarded-video actions hide the UI
 * and call back into OpenChest, GiveDoubleGold or FinishSaveTournament; in the editor they call
 * these directly with success. Most exits reach Skip, which credits _goldValue and returns to the
 * main menu, unless it is the first match, which starts the tutorial instead.
 */
using EasyMobile;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Event = Spine.Event;

public class EndGameScreen : SimpleMenu<EndGameScreen> {
    public GameObject X2GoldContainer;
    public GameObject ChestContainer;
    public Animator BGAnimator;
    public GameObject WinBannerContainer;
    public GameObject LoseBannerContainer;
    public Image Banner;
    public Text TitleText;
    public string ChestName;
    public Text EndText;
    public GameObject SkipButton;
    public GameObject OpenButtons;
    public GameObject OpenWithAdsButton;
    public GameObject OpenFirstChestButton;

    public GameObject TournamentButtons;
    public GameObject TournamentWonButton;
    public GameObject TournamentLostButton;

    public Text BonusChestText;

    public SkeletonAnimation ChestAnimator;
    [SpineAnimation(dataField: "ChestAnimation")]
    public string ChestIdleAnimation;
    [SpineAnimation(dataField: "ChestAnimation")]
    public string ChestOpenAnimation;

    /// <summary>
    /// Seconds left before the skip button appears; Update counts it down and shows the button at
    /// zero or below.
    /// </summary>
    private float _timer;
    /// <summary>
    /// Gold earned this battle, set in ShowEndPopup; Skip, TournamentNext, TournamentLeave and
    /// GiveDoubleGold add it to the player.
    /// </summary>
    private int _goldValue;

    /// <summary>
    /// Set only after a successful rewarded save; TournamentExit and FinishTournamentExit use it to
    /// decide whether to warn and whether to clear the save.
    /// </summary>
    private bool _tournamentSaved;

    private void OnEnable()
    {
        UI.ToggleUI(gameObject, true);

        switch (Singleton<BattleConfiguration>.Instance.BattleType)
        {
            case BattleTypeEnum.Tutorial:
            case BattleTypeEnum.Battle:
            case BattleTypeEnum.Tournament:
            case BattleTypeEnum.OnlinePVP:
            case BattleTypeEnum.BossBattle:
                ShowEndPopup();
                break;
            case BattleTypeEnum.Boxes:
                break;
            case BattleTypeEnum.Ducks:
                // A ducks round shows results only once the configuration reports the game ended;
                // before that nothing is shown here.
                if (Singleton<BattleConfiguration>.Instance.GameEnded)
                {
                    ShowEndPopup();
                }

                break;
        }
    }

    

    public void ShowEndPopup()
    {
        GameAdManager.PreloadVideos();
        _goldValue = 0;
        Singleton<Player>.Instance.CurrentCharacter =
           Singleton<BattleConfiguration>.Instance.PlayerA;

        // Ducks always takes the win presentation, whatever PlayerWon says.
        if (Singleton<BattleConfiguration>.Instance.PlayerWon ||
            Singleton<BattleConfiguration>.Instance.BattleType == BattleTypeEnum.Ducks)
        {
            WinBannerContainer.gameObject.SetActive(true);
            LoseBannerContainer.gameObject.SetActive(false);
            TitleText.text = "You Won!".Localized();
            SoundManager.Instance.PlayEffect(SoundManager.Effects.Win);
            GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().StartWithAnimation = "win";
        }
        else
        {
            WinBannerContainer.gameObject.SetActive(false);
            LoseBannerContainer.gameObject.SetActive(true);
            TitleText.text = "You Lost!".Localized();
            SoundManager.Instance.PlayEffect(SoundManager.Effects.Lost);
            GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().StartWithAnimation = "lose";
        }

        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = true;
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().UpdateCharacter(true);

        switch (Singleton<BattleConfiguration>.Instance.BattleType)
        {
            case BattleTypeEnum.Ducks:
                // Example: 5 gold per duck and 4 hits give 20, then any gold collected during the
                // round is added.
                _goldValue = Singleton<GameManager>.Instance.Config.GameSettings.GoldPerDuck * Singleton<BattleConfiguration>.Instance.Hits;
                _goldValue += DucksManager.GoldCollected;
                break;
            case BattleTypeEnum.Tutorial:
            case BattleTypeEnum.Battle:
            case BattleTypeEnum.OnlinePVP:
            case BattleTypeEnum.BossBattle:
                if (Singleton<BattleConfiguration>.Instance.PlayerWon)
                {
                    _goldValue = Singleton<GameManager>.Instance.Config.GameSettings.GetWinGold();
                    Singleton<StatisticsManager>.Instance.WinsCount++;
                    // This boss-battle win counter also rises on wins in ordinary, tutorial and
                    // online battles, since it shares this branch.
                    BossBattleStatisticsManager.WinsCountForBossBattle++;
                }
                else
                {
                    // A loss still pays the configured loss gold and counts a loss.
                    _goldValue = Singleton<GameManager>.Instance.Config.GameSettings.GetLostGold();
                    Singleton<StatisticsManager>.Instance.LosesCount++;
                }
                _goldValue += BattleManager.GoldCollected;
                break;

            case BattleTypeEnum.Tournament:
                if (Singleton<BattleConfiguration>.Instance.PlayerWon)
                {
                    _goldValue = Singleton<GameManager>.Instance.Config.GameSettings.GetWinGold();
                    // Ended is read after Advance, so it already reflects this win.
                    Singleton<BattleConfiguration>.Instance.Tournament.Advance();
                    if (Singleton<BattleConfiguration>.Instance.Tournament.Ended)
                    {
                        // Keeps the best tournament level reached: the finished tournament's level
                        // plus one, never lowering a stored value. E.g. finishing level 2 with a
                        // stored 1 stores 3; with a stored 5 it stays 5.
                        Singleton<StatisticsManager>.Instance.TournamentLevel = Mathf.Max(Singleton<BattleConfiguration>.Instance.Tournament.TournamentLevel + 1,
                            Singleton<StatisticsManager>.Instance.TournamentLevel);
                    }
                }
                // A lost tournament leaves _goldValue at 0, so only the gold collected in battle
                // is awarded and no win or loss is counted.
                _goldValue += BattleManager.GoldCollected;
                break;
        }

        // A boss won is recorded as defeated, and the wins toward the next boss start again.
        if (Singleton<BattleConfiguration>.Instance.BattleType == BattleTypeEnum.BossBattle)
        {
            // Every boss battle, won or lost, counts as a game with a boss.
            BossBattleStatisticsManager.GamesWithBossesCount++;
            if (Singleton<BattleConfiguration>.Instance.PlayerWon)
            {
                BossBattleStatisticsManager.DefeatedBossesCount++;
                BossBattleStatisticsManager.IsBossDefeated = true;
                BossBattleStatisticsManager.AddCompletedBoss(Singleton<BattleConfiguration>.Instance.PlayerB.Name);
                BossBattleStatisticsManager.WinsCountForBossBattle = BossBattleStatisticsManager.OldWinsCountForBossBattle = 0;
            }
        }

        // Sends 2 when a match was already counted and 1 for the first; MatchesCount rises only
        // afterwards, so this reads the count before this match.
        Singleton<BattleConfiguration>.Instance.SendGameEndAnalytics(Singleton<StatisticsManager>.Instance.MatchesCount >= 1 ? 2 : 1);
        Singleton< GameManager>.Instance.Config.BattleMatchesSettings.FireEvent(BattleMatchesSettings.BattleEvent.EndBattle);
        Singleton<StatisticsManager>.Instance.MatchesCount++;
        Singleton<StatisticsManager>.Instance.CurrentSessionMatchesCount++;
        // Only the gold template is localized; the plus sign is prepended outside it, so 120 with
        // an unchanged template shows +120 Gold.
        EndText.text = string.Format("+" + "{0} Gold".Localized(), _goldValue);
        EnableButtons();
        // Restarts the skip countdown and hides the button until Update sees the timeout expire.
        _timer = Singleton<GameManager>.Instance.Config.GameSettings.SkipButtonTimeout;
        SkipButton.SetActive(false);
        GameAdManager.PreloadReward();
    }

    public void DisableButton()
    {

    }

    public void EnableButtons()
    {
        // The no-ads banner and gold container stay hidden while this screen is up; Skip turns
        // them back on.
        Singleton<GameManager>.Instance.ToggleNoAdsBanner(false);
        Singleton<GameManager>.Instance.ToggleGoldContainer(false);
        TournamentButtons.SetActive(false);
        TournamentWonButton.SetActive(false);
        TournamentLostButton.SetActive(false);
        switch (Singleton<BattleConfiguration>.Instance.BattleType)
        {
            case BattleTypeEnum.Battle:
            case BattleTypeEnum.Ducks:
            case BattleTypeEnum.OnlinePVP:
            case BattleTypeEnum.BossBattle:
                // Regular modes open the chest through a rewarded ad, and DisplayAward decides
                // whether double gold is offered first.
                OpenFirstChestButton.SetActive(false);
                OpenWithAdsButton.SetActive(true);
                DisplayAward();
                break;
            case BattleTypeEnum.Tutorial:
                BGAnimator.SetTrigger("ShowChest");
                // The tutorial gets a free chest button with no ad and no bonus text.
                OpenFirstChestButton.SetActive(true);
                OpenWithAdsButton.SetActive(false);
                BonusChestText.gameObject.SetActive(false);
                break;
            case BattleTypeEnum.Tournament:
                BonusChestText.gameObject.SetActive(false);
                BGAnimator.SetTrigger("ShowChest");
                OpenButtons.SetActive(false);
                SkipButton.SetActive(false);
                // A finished tournament shows only the won or lost button; a running one shows
                // TournamentButtons instead.
                if (Singleton<BattleConfiguration>.Instance.Tournament.Ended)
                {
                    TournamentButtons.SetActive(false);
                    if (Singleton<BattleConfiguration>.Instance.PlayerWon)
                    {
                        TournamentWonButton.SetActive(true);
                    }
                    else
                    {
                        TournamentLostButton.SetActive(true);
                    }
                }
                else
                {
                    TournamentButtons.SetActive(true);
                }
                break;

        }
    }

    public void TournamentSave()
    {
        // The UI stays off while the ad plays; both the reward callback and the trailing callback
        // turn it back on.
        UI.ToggleUI(gameObject, false);

        if (ApplicationPlatform.IsEditor())
        {
            // The editor skips the ad and reports success directly.
            FinishSaveTournament(true);
        }
        else
        {
            GameAdManager.ShowVideoForReward(FinishSaveTournament, AdLocation.LevelComplete, "save tournament", (flag) =>
            {
                UI.ToggleUI(gameObject, true);
            });
        }
    }

    private void FinishSaveTournament(bool success)
    {
        UI.ToggleUI(gameObject, true);
        if (success)
        {
            // Marks the tournament saved so exiting later keeps the save and needs no warning.
            _tournamentSaved = true;
            Singleton<BattleConfiguration>.Instance.Tournament.Save();
        }
    }

    public void TournamentNext()
    {

        Singleton<BattleConfiguration>.Instance.Tournament.ClearSave();
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = false;
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().SpineController.Idle();
        SoundManager.Instance.StopLoopedSound();

        // This path continues the tournament instead of going through Skip, so the battle gold is
        // credited here.
        Singleton<Player>.Instance.AddGold(_goldValue);
        Singleton<GameManager>.Instance.ContinueTournament();
    }

    public void TournamentClaim()
    {
        // A resumed tournament is still saved; once won it is over.
        Singleton<BattleConfiguration>.Instance.Tournament.ClearSave();
        // Disabling the button prevents a second claim while the open animation plays.
        TournamentWonButton.GetComponent<Button>().interactable = false;
        ChestAnimator.AnimationState.SetAnimation(0, ChestOpenAnimation, false);
        float time = ChestAnimator.Skeleton.Data.FindAnimation(ChestOpenAnimation).Duration;

        // The reward is given only after the open animation's full length, looked up by name in
        // the skeleton data, through Invoke by method name.
        Invoke("FinishOpenTournamentReward", time);
    }

    private void DisplayAward()
    {
        // True on the 3rd, 6th, 9th and later multiples of session matches; ShowEndPopup already
        // raised the count, so the third match of a session is the first to offer double gold.
        var doubleGold = Singleton<StatisticsManager>.Instance.CurrentSessionMatchesCount % 3 == 0;
        if (doubleGold)
        {
            X2GoldContainer.SetActive(true);

        }
        else
        {
            BGAnimator.SetTrigger("FromDoubleToChest");
        }
    }

    private void FinishOpenTournamentReward()
    {
        ChestPopup popup = null;

        switch (Singleton<BattleConfiguration>.Instance.Tournament.RewardType)
        {
            case ItemType.Chest:
                popup = Singleton<GameManager>.Instance.ShowChestPopup(Singleton<BattleConfiguration>.Instance.Tournament.Chest, "tournament_end").GetComponent<ChestPopup>();
                // A chest reward returns to the menu once its popup finishes; gold and character
                // rewards call Skip at once.
                popup.OnFinished += Skip;
                break;
            case ItemType.Gold:
                Singleton<Player>.Instance.AddGold(Singleton<BattleConfiguration>.Instance.Tournament.RewardGold, true);
                Skip();
                break;
            case ItemType.Character:
                Singleton<GameManager>.Instance.Config.GameSettings.GetCharacter(Singleton<BattleConfiguration>.Instance.Tournament.RewardCharacter).Opened = true;
                Skip();
                break;
        }
    }

    public void TournamentExit()
    {
        // A warning popup appears only when the tournament is unsaved and still running; its
        // OnExit continues to FinishTournamentExit.
        if (!_tournamentSaved &&
            Singleton<BattleConfiguration>.Instance.Tournament.Ended == false)
        {
            TournamentNotSavedPopup popup = Singleton<GameManager>.Instance.ShowPopup("TournamentNotSavedPopup").GetComponent<TournamentNotSavedPopup>();
            popup.OnExit += FinishTournamentExit;
        }
        else
        {
            FinishTournamentExit();
        }
    }

    public void FinishTournamentExit()
    {
        // An unsaved tournament is discarded on exit; a saved one is kept so it can be resumed.
        if (!_tournamentSaved)
        {
            Singleton<BattleConfiguration>.Instance.Tournament.ClearSave();
        }
        Skip();
    }

    public void TournamentLeave()
    {
        Singleton<BattleConfiguration>.Instance.Tournament.ClearSave();
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = false;
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().SpineController.Idle();
        SoundManager.Instance.StopLoopedSound();
        Singleton<Player>.Instance.AddGold(_goldValue, true);
        Skip();
    }

    public void WatchAd()
    {
        UI.ToggleUI(gameObject, false);
        if (ApplicationPlatform.IsEditor())
        {
            OpenChest(true);
        }
        else
        {
            GameAdManager.ShowVideoForReward(OpenChest,
            AdLocation.LevelComplete, "open chest end battle",
                (isSuccess) =>
                {
                    UI.ToggleUI(gameObject, true);
                });
        }
    }

    public void OpenChest(bool success)
    {
        // A failed ad restores the UI and leaves the chest closed.
        if (!success)
        {
            UI.ToggleUI(gameObject, true);
            return;
        }

        // Buttons are locked for the open animation and unlocked in FinishOpenChest, which runs
        // after the animation's duration.
        OpenFirstChestButton.GetComponent<Button>().interactable = false;
        OpenWithAdsButton.GetComponentInChildren<Button>().interactable = false;
        SkipButton.GetComponent<Button>().interactable = false;
        ChestAnimator.AnimationState.SetAnimation(0, ChestOpenAnimation, false);

        var time = ChestAnimator.Skeleton.Data.FindAnimation(ChestOpenAnimation).Duration;

        Invoke("FinishOpenChest", time);
    }

    private void FinishOpenChest()
    {
        ChestPopup popup = null;
        OpenFirstChestButton.GetComponent<Button>().interactable = true;
        OpenWithAdsButton.GetComponentInChildren<Button>().interactable = true;
        SkipButton.GetComponent<Button>().interactable = true;


        // Tournaments open the tournament's own chest; every other mode opens ChestName.
        if (Singleton<BattleConfiguration>.Instance.BattleType == BattleTypeEnum.Tournament)
        {
            popup = Singleton<GameManager>.Instance.ShowChestPopup(Singleton<BattleConfiguration>.Instance.Tournament.Chest, "end_game").GetComponent<ChestPopup>();
        }
        else
        {
            popup = Singleton<GameManager>.Instance.ShowChestPopup(ChestName, "end_game").GetComponent<ChestPopup>();
        }

        if (popup != null)
        {
            popup.OnFinished += Skip;
        }
    }

    public void OpenFirstChest()
    {
        // Same flow as OpenChest but with no ad, ending in the fixed first_chest popup.
        OpenFirstChestButton.GetComponent<Button>().interactable = false;
        OpenWithAdsButton.GetComponentInChildren<Button>().interactable = false;
        SkipButton.GetComponent<Button>().interactable = false;
        ChestAnimator.AnimationState.SetAnimation(0, ChestOpenAnimation, false);

        var time = ChestAnimator.Skeleton.Data.FindAnimation(ChestOpenAnimation).Duration;

        Invoke("FinishOpenFirstChest", time);
    }

    private void FinishOpenFirstChest()
    {
        OpenFirstChestButton.GetComponent<Button>().interactable = true;
        OpenWithAdsButton.GetComponentInChildren<Button>().interactable = true;
        SkipButton.GetComponent<Button>().interactable = true;
        ChestPopup popup = Singleton<GameManager>.Instance.ShowChestPopup("first_chest", "end_game").GetComponent<ChestPopup>();
        popup.OnFinished += Skip;
    }

    public void GiveDoubleGold(bool isSuccess)
    {
        if (isSuccess)
        {
            // Adds _goldValue once here, and Skip, reached through SkipDoubleGold, adds it again,
            // so 50 earned becomes 100; on the first-match tutorial path Skip returns before its
            // own credit.
            Singleton<Player>.Instance.AddGold(_goldValue);
            SkipDoubleGold();
        }
        else
        {
            UI.ToggleUI(gameObject, true);
        }

    }

    public void WatchAdForDoubleGold()
    {
        UI.ToggleUI(gameObject, false);
        if (ApplicationPlatform.IsEditor())
        {
            GiveDoubleGold(true);
        }
        else
        {
            GameAdManager.ShowVideoForReward(GiveDoubleGold,
                AdLocation.LevelComplete, "double gold end battle", (isSuccess) =>
                {
                    UI.ToggleUI(gameObject, true);
                });
        }
    }

    public void SkipDoubleGold()
    {
        Skip();
    }

    public void OnSkipDoubleGoldEndAnimation()
    {
        UI.ToggleUI(gameObject, true);
    }

    public void Skip()
    {
        // ShowEndPopup has already raised MatchesCount, so a value of 1 or less marks the first
        // counted match: the tutorial starts and no gold is credited or menu shown.
        if (Singleton<StatisticsManager>.Instance.MatchesCount <= 1)
        {
            Singleton<GameManager>.Instance.StartTutorial(true, 2);
            Singleton<AnalyticsManager>.Instance.ScreenChange("main menu", "tutorial");
            return;
        }

        Singleton<GameManager>.Instance.ToggleNoAdsBanner(true);
        Singleton<GameManager>.Instance.ToggleGoldContainer(true);
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = false;
        GameObject.Find("CurrentCharacter").GetComponent<CurrentCharacterShowcase>().SpineController.Idle();
        SoundManager.Instance.StopLoopedSound();
        Singleton<Player>.Instance.AddGold(_goldValue, true);
        MainMenuScreen.Show();
        MainMenuScreen.Instance.AfterEndGameScreen();
    }

    public override void OnBackPressed()
    {
        Skip();
    }

    private void Update()
    {
        // Tournament and tutorial screens never reveal the skip button from the timer.
        if (Singleton<BattleConfiguration>.Instance.BattleType == BattleTypeEnum.Tournament || BattleConfiguration.Instance.BattleType == BattleTypeEnum.Tutorial) return;

        // Counts down only while positive; once at or below zero the button is set active every
        // frame.
        if (_timer > 0) _timer -= Time.deltaTime;

        if (_timer <= 0)
        {
            SkipButton.SetActive(true);
        }
    }
}
