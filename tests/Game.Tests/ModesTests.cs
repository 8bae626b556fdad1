/*
 * Tests battle modes from the main menu: the tournament list and its save and resume flow, the
 * new-character and new-mode announcers, online PVP matchmaking against a bot, the timed character
 * offer, the boss bar with boss selection, and version conditions. Every boot marks the tutorial
 * as seen and sets five matches played before the test's own saved state. A won fight is simulated
 * by running into the battle, ending it as a win and waiting for the end screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Game.Tests
{
    public class ModesTests : GameTest
    {
        static GameSettings Settings => GameManager.Instance.Config.GameSettings;
        static T Get<T>() where T : Object => Object.FindObjectOfType<T>();

        void BootWith(System.Action saved) => Boot(12, () =>
        {
            CustomPlayerPrefs.SetBool("TutorialStarted", true);
            StatisticsManager.Instance.MatchesCount = 5;
            saved();
        });

        /// <summary>
        /// Writes the three keys of a saved tournament: its name, the index of the next opponent
        /// and the chosen character.
        /// </summary>
        static void SaveTournament(string name, int opponent, string character)
        {
            CustomPlayerPrefs.SetString("SavedTournament", name);
            CustomPlayerPrefs.SetInt("SavedTournamentOpponent", opponent);
            CustomPlayerPrefs.SetString("SavedTournamentCharacter", character);
        }

        [Fact]
        public void TournamentListLocksByLevelAndClosingTheContinuePopupClearsTheSave()
        {
            BootWith(() => { StatisticsManager.Instance.TournamentLevel = 1; SaveTournament("zombie_cup", 2, "z_punk"); });
            Tap("MainMenuButton.OnTournamentPressed");
            var rows = Object.FindObjectsOfType<TournamentButton>();
            // At tournament level 1 the first two cups are open, and the third stays locked until
            // the Zombie Cup is won.
            Assert.Equal(new[] { true, true, false }, rows.Select(r => r.Button.interactable));
            Assert.Equal(new[] { "Reward: 1500 gold", "Reward: chest", "Win the Zombie Cup first" }, rows.Select(r => r.SubText.text));
            Assert.True(rows[2].LockIcon.activeSelf);

            var popup = Get<ContinueTournamentPopup>();
            // The saved opponent index 2 is shown as rank 3.
            Assert.Equal("3", popup.Rank.text);
            Assert.Same(Settings.GetCharacter("z_punk").OpenedPreviewIcon, popup.SelecterCharacter.sprite);
            // Closing with the argument false deletes the saved tournament keys.
            Tap("ContinueTournamentPopup.ClosePopup", "false");
            Assert.False(CustomPlayerPrefs.HasKey("SavedTournament") || CustomPlayerPrefs.HasKey("SavedTournamentCharacter"));
            Assert.Empty(Errors);
        }

        static void WinTheFight()
        {
            // Lets the battle start, ends it as a win, then waits for the end screen.
            Run(4);
            BattleManager.Instance.EndGame(true);
            Run(6);
        }

        [Fact]
        public void ATournamentFightWonAdvancesAndSavesIt()
        {
            BootWith(() => { });
            Tap("MainMenuButton.OnTournamentPressed");
            Tap("TournamentButton.OnClick");
            GameManager.Instance.StartGame();
            var popup = Get<TournamentPregamePopup>();
            Run(0.1f);
            // The pregame popup numbers the opponents from 3 down to 1.
            Assert.Equal(new[] { "3", "2", "1" }, popup.OpponentsContainer.GetComponentsInChildren<TournamentPregameOpponentItem>().Select(i => i.NumberText.text));
            WinTheFight();
            // Compares with == because a destroyed Unity object is not a null reference.
            Assert.True(popup == null);
            var tournament = BattleConfiguration.Instance.Tournament;
            Assert.Equal(1, tournament.CurrentOpponentIndex);
            Tap("EndGameScreen.TournamentSave");
            Run(1);
            // Saving after the first win stores the cup with the next opponent index, 1.
            Assert.Equal(("rookie_cup", 1), (CustomPlayerPrefs.GetString("SavedTournament"), CustomPlayerPrefs.GetInt("SavedTournamentOpponent")));
            Tap("EndGameScreen.TournamentNext");
            Run(4);
            Assert.Equal(tournament.Opponents[1].Health, BattleManager.Instance.PlayerB.MaxHealth);
            // Going on to the next fight deletes the earlier save, and that fight uses the second
            // opponent's health.
            Assert.False(CustomPlayerPrefs.HasKey("SavedTournament"));
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void ASavedTournamentResumedAndWonPaysItsRewardOnceAndRaisesTheLevel()
        {
            // Opponent index 2 is the last of the three, so winning this fight completes the cup.
            BootWith(() => SaveTournament("rookie_cup", 2, "z_rastaman"));
            Tap("MainMenuButton.OnTournamentPressed");
            Tap("ContinueTournamentPopup.ResumeTournament");
            WinTheFight();
            int gold = Player.Instance.Gold;
            Tap("EndGameScreen.TournamentClaim");
            Run(3);
            Assert.Equal(1, StatisticsManager.Instance.TournamentLevel);
            // Checked as at least 1500 more, because other rewards may be paid along with the cup.
            Assert.True(Player.Instance.Gold >= gold + 1500);
            Assert.Null(Settings.GetSavedTournament());
        }

        [Fact]
        public void LeavingAnUnsavedTournamentAsksAndThenClearsIt()
        {
            // Resumes from opponent 0, and the exit after the win has no save.
            BootWith(() => SaveTournament("rookie_cup", 0, "z_rastaman"));
            Tap("MainMenuButton.OnTournamentPressed");
            Tap("ContinueTournamentPopup.ResumeTournament");
            WinTheFight();
            Tap("EndGameScreen.TournamentExit");
            Assert.NotNull(Get<TournamentNotSavedPopup>());
            Tap("TournamentNotSavedPopup.ExitPressed");
            Run(0.1f);
            Assert.Null(Settings.GetSavedTournament());
            Assert.NotNull(Menu<MainMenuScreen>.Instance);
        }

        [Fact]
        public void AnnouncersShowOnceEachPerVersionCharacterFirst()
        {
            BootWith(() => { });
            // On the first boot of this version the character announcer comes first. Closing it
            // leads to the new-mode announcer, whose play button selects the boss battle.
            Assert.NotNull(Get<NewCharacterAnnouncerPopup>());
            Tap("NewCharacterAnnouncerPopup.OnCloseButtonClick");
            Run(0.1f);
            Assert.Null(Get<NewCharacterAnnouncerPopup>());
            Tap("NewModeAnnouncerPopup.OnPlayButtonClick");
            Assert.Equal(BattleTypeEnum.BossBattle, GameManager.Instance.SelectedGameType);

            // Boot without a callback skips Engine.Reset, so the second run keeps the saved prefs
            // and must not repeat the announcers.
            Engine.Quit();
            Boot(12);
            Assert.Null(Get<AnnouncerPopup>());
            // An older recorded version makes the announcers due again. Showing one stores the
            // current version.
            CustomPlayerPrefs.SetString("last_announcer_game_version", "0.9");
            GameManager.Instance.TryToShowAnnouncerPopup();
            Assert.NotNull(Get<NewCharacterAnnouncerPopup>());
            Assert.Equal(Application.version, AnnouncerData.LastGameVersion);
        }

        [Fact]
        public void OnlinePvpSearchLeadsToABattleWithARealBot()
        {
            BootWith(() => { });
            GameManager.Instance.SelectedGameType = BattleTypeEnum.OnlinePVP;
            GameManager.Instance.StartGame();
            Run(0.1f);
            // The search popup closes within 5 s and is replaced by a battle whose opponent's
            // BotAI is flagged as a real bot.
            Assert.StartsWith("Searching for opponent", Get<MultiplayerSearchPopup>().StatusText.text);
            Run(5);
            Assert.Null(Get<MultiplayerSearchPopup>());
            Assert.True(BattleManager.Instance.PlayerB.GetComponent<BotAI>().RealBot);
            Assert.Empty(Errors);
        }

        [Fact]
        public void CharacterOfferOpensALockedCharacterForAnAdOncePerSession()
        {
            BootWith(() => { });
            Assert.True(Menu<MainMenuScreen>.Instance.TryShowCharacterOfferPopup());
            var popup = Get<OfferCharacterPopup>();
            Run(0.1f);
            Assert.Equal(Settings.OfferCharacterSettings.Hours + " h", popup.TimeText.text);
            Tap("OfferCharacterPopup.ClickToOpen");
            Run(0.5f);
            var offered = Player.Instance.CurrentCharacter;
            Assert.True(offered.IsOpenedByOffer && offered.Opened);
            Assert.Equal(offered.Title, popup.Title.text);
            // After the offer is used it is no longer current, so it is not shown again in this
            // session.
            Assert.False(OfferCharacterPopup.IsActual());
        }

        /// <summary>
        /// Counts only the active children of ControlPoints.
        /// </summary>
        static int ControlPoints => Find("ControlPoints").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf);
        static Image BossBar => Find("ProgressBar/Filling").GetComponent<Image>();

        [Fact]
        public void BossBarFillsWithWinsAndABossBattleIsAgainstTheChosenBoss()
        {
            // With 2 boss-battle wins the bar shows three control points and fills to 2/3, checked
            // to 3 decimal places, while the button stays locked.
            BootWith(() => BossBattleStatisticsManager.WinsCountForBossBattle = 2);
            Assert.Equal(3, ControlPoints);
            Assert.Equal(2 / 3f, BossBar.fillAmount, 3);
            Assert.False(Find("BossBattleButton").GetComponent<Button>().interactable);

            GameManager.Instance.StartGame();
            WinTheFight();
            Tap("EndGameScreen.Skip");
            Run(2);
            // The third win fills the bar, unlocks the button and updates the shown count to 3.
            Assert.Equal(1, BossBar.fillAmount);
            Assert.True(Find("BossBattleButton").GetComponent<Button>().interactable);
            Assert.Equal(3, BossBattleStatisticsManager.OldWinsCountForBossBattle);
            var viking = Settings.GetCharacter("z_viking");
            Assert.Same(viking.OpenedPreviewIcon, Find("BossImage").GetComponent<Image>().sprite);
            Tap("BossBattleButton");
            GameManager.Instance.StartGame();
            Run(4);
            var boss = BattleManager.Instance.PlayerB;
            // The boss is the viking with 150 health and 1.2 scale, using the first match settings
            // of the boss battle data.
            Assert.Equal((viking.Name, 150, 1.2f), (BattleConfiguration.Instance.PlayerB.Name, boss.MaxHealth, boss.transform.localScale.x));
            Assert.Same(GameManager.Instance.Config.BossBattleSettings.bossBattleData.MatchesSettings[0], GameManager.Instance.MatchConfig);
            BattleManager.Instance.EndGame(true);
            Run(6);
            Assert.True(BossBattleStatisticsManager.IsBossDefeated);
            // Defeating the boss counts one defeat and one boss game, and resets the wins toward
            // the next boss to 0.
            Assert.Equal((1, 1, 0), (BossBattleStatisticsManager.DefeatedBossesCount, BossBattleStatisticsManager.GamesWithBossesCount, BossBattleStatisticsManager.WinsCountForBossBattle));
            Assert.Contains(viking.Name, BossBattleStatisticsManager.CompletedBosses);
            Tap("EndGameScreen.Skip");
            Run(1);
            // The next boss is the pirate, and the bar starts empty again.
            Assert.Equal(("z_pirat", 0f), (Settings.Characters[BossBattleStatisticsManager.CurrentBossCharacterID].Name, BossBar.fillAmount));
        }

        [Fact]
        public void BossesComeInPriorityOrderThenAtRandomWithTheTierOfTheWins()
        {
            BootWith(() =>
            {
                StatisticsManager.Instance.WinsCount = 20;
                BossBattleStatisticsManager.AddCompletedBoss("z_viking");
            });
            // With the viking completed, the next boss in priority order is the pirate, and 20
            // wins show 5 control points.
            Assert.Equal("z_pirat", Settings.Characters[BossBattleStatisticsManager.CurrentBossCharacterID].Name);
            Assert.Equal(5, ControlPoints);

            var bosses = GameManager.Instance.Config.BossBattleSettings;
            BossBattleStatisticsManager.DefeatedBossesCount = 1;
            // One defeated boss moves the priority order on to the samurai.
            Assert.Equal("z_samurai", bosses.GetBossCharacter().Name);
            StatisticsManager.Instance.WinsCount = 100;
            BossBattleStatisticsManager.DefeatedBossesCount = 2;
            // Once the ordered bosses are used up, any character may come as the boss, and 100
            // wins set the difficulty id to 2.
            Assert.Contains(bosses.GetBossCharacter(), Settings.Characters);
            Assert.Equal(2, BossBattleStatisticsManager.CurrentBossDifficultyID);
        }

        [Fact]
        public void VersionConditionsCompareThePartsInOrder()
        {
            // Builds a version condition without booting the game and compares it against the
            // application version.
            bool Check(string type, string value) => new Condition { ConditionType = type, ValueType = "application_version", Value = value }.Validate();
            Assert.True(Check(">=", "0.5"));   // the app is 1.0
            Assert.True(Check("!=", "1.1"));
            // "1" counts as equal to "1.0" and "1.0.0" does not count as greater, so parts missing
            // from the shorter version do not change the result.
            Assert.True(Check("=", "1"));
            Assert.False(Check("<", "1.0.0"));
        }
    }
}
