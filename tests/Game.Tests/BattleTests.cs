/*
 * Drives the game end to end through the engine host and checks battle state, UI texts, statistics
 * and gold. Each test either boots to the menu and presses Play, or loads the battle scene
 * straight away with a chosen pair of characters. It then feeds taps and drags, advances simulated
 * time, and asserts on the result. Log lines that start with "Exception" or "Error" after
 * _logStart count as battle errors, so where _logStart is taken decides which phase those checks
 * cover. AimAtBot finds a drag that hits the bot by sampling throw arcs against the physics scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class BattleTests : GameTest
    {
        /// <summary>
        /// Read afresh on every access, so waits such as Battle != null see the manager once the
        /// battle scene has made one.
        /// </summary>
        static BattleManager Battle => BattleManager.Instance;
        /// <summary>
        /// Number of log lines present when the phase under test began. BattleErrors and the log
        /// checks skip that many lines. Set by PlayFromMenu and StartBattle, and set again in the
        /// tutorial test before the chest is opened.
        /// </summary>
        int _logStart;

        /// <summary>Errors logged since the battle began (the menu's own are not the battle's).</summary>
        IEnumerable<string> BattleErrors => Log.Skip(_logStart).Where(l => l.StartsWith("Exception") || l.StartsWith("Error"));

        /// <summary>Boots to the menu (the matches played so far saved), presses Play and Play again on the character selection.</summary>
        void PlayFromMenu(int matchesPlayed = 0)
        {
            // Without TutorialStarted the boot goes into the tutorial battle, as the tutorial test
            // shows, so the flag is set here to stop at the menu. The matches count is written in
            // the same setup.
            Boot(12, () =>
            {
                CustomPlayerPrefs.SetBool("TutorialStarted", true);
                StatisticsManager.Instance.MatchesCount = matchesPlayed;
            });
            // Taken after the boot, so errors the menu logs on its way up are not blamed on the
            // battle.
            _logStart = Log.Count;
            Tap("PlayButton");
            Run(0.5f);
            Tap("CharacterSelectionScreen.OnPlayPressed");
            // Uses Engine.RunUntil directly, so nothing is asserted if the manager never appears
            // within 1 s. The tests' own checks fail instead.
            Engine.RunUntil(() => Battle != null, 1);
        }

        /// <summary>Loads the battle scene straight away, rastaman (or the given player) against drunkie, and runs to the first turn.</summary>
        void StartBattle(int matchesPlayed = 0, string player = "z_rastaman")
        {
            // Skips the menu. Scenes are registered, the engine is reset, and the matches count is
            // set. The configuration is then filled by hand: the first level, the given character
            // as player A and drunkie as player B.
            Host.Scenes.Register();
            Engine.Reset(DataFolder);
            StatisticsManager.Instance.MatchesCount = matchesPlayed;
            var conf = BattleConfiguration.Instance;
            var settings = Resources.Load<GameSettings>("GameSettings");
            conf.Level = Resources.Load<LevelsSettings>("Levels").Levels[0];
            conf.PlayerA = settings.GetCharacter(player);
            conf.PlayerB = settings.GetCharacter("z_drunkie");
            _logStart = Log.Count;
            // Waits at most 2 s for the first turn, again without an assert of its own.
            Engine.LoadScene("BattleScene");
            Engine.RunUntil(() => Battle.CurrentPlayer != null, 2);
        }

        /// <summary>The host's drag from the screen centre.</summary>
        static void Drag(Vector2 to) =>
            Host.Program.Execute(new[] { "drag", "960", "540", to.x.ToString(CultureInfo.InvariantCulture), to.y.ToString(CultureInfo.InvariantCulture) }, TextWriter.Null);

        /// <summary>
        /// Where a player drags to, pulling back against the throw: the middle of the first run of angles whose arcs from
        /// the weapon, at full power or else weaker, meet the bot before the level (a drag of d pixels gives the power
        /// 0.2 + d / 240).
        /// </summary>
        static Vector2 AimAtBot()
        {
            var aim = Battle.AimController;
            // Arcs start from the weapon's origin on the current player's skeleton, not from the
            // character's root.
            var from = (Vector2)Battle.CurrentPlayer.SpineController.WeaponOrigin.position;
            // Shift binds tighter than |, so this is (1 << Level) | (1 << Characters). The overlap
            // checks see both the level and the fighters.
            int mask = 1 << LayerMask.NameToLayer("Level") | 1 << LayerMask.NameToLayer("Characters");
            // Samples the ballistic path from + v·t + ½·g·t² every 0.01 s up to 5 s, about 500
            // points, with a circle of radius 0.2. The first overlap decides the result. An arc
            // that touches the level first gives false, as does one that touches nothing in 5 s.
            bool Meets(Vector2 velocity)
            {
                for (float t = 0; t < 5; t += 0.01f)
                {
                    var hit = Physics2D.OverlapCircle(from + velocity * t + 0.5f * Physics2D.gravity * t * t, 0.2f, mask);
                    if (hit != null) return hit.GetComponentInParent<Character>() == Battle.OtherPlayer;
                }
                return false;
            }
            // Powers are tried strongest first, so the returned drag uses the highest power that
            // has any hitting angle.
            foreach (var power in new[] { 2f, 1.5f, 1f })
            {
                var run = new List<float>();
                // The run ends at the first miss after a hit. Once run is non-empty, run.Last()
                // must equal the previous angle. For hits at 30, 30.5 and 31 and a miss at 31.5,
                // the test at 32 fails and the run is [30, 30.5, 31]. Angles 5 + k·0.5 are exact
                // in float, so the equality holds.
                for (float angle = 5; angle < 85 && (run.Count == 0 || run.Last() == angle - 0.5f); angle += 0.5f)
                    if (Meets(aim.ForceMult * power * new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)))) run.Add(angle);
                if (run.Count == 0) continue;
                // Takes the middle entry, index Count / 2. For [30, 30.5, 31] that is 30.5°.
                var middle = run[run.Count / 2] * Mathf.Deg2Rad;
                // The drag point lies from the centre (960, 540) against the throw direction.
                // Power 2 uses 480 px. The other powers invert d = (power − 0.2)·240, so 1.5 gives
                // 312 px and 1 gives 192 px.
                return new Vector2(960, 540) - new Vector2(Mathf.Cos(middle), Mathf.Sin(middle)) * (power == 2 ? 480 : (power - 0.2f) * 240);
            }
            // Reached only when none of the three powers has a single hitting angle between 5° and
            // 85°.
            throw new InvalidOperationException("no arc meets the bot");
        }

        [Fact]
        public void PlayShowsTheVersusPopupThenTheBotGreetsAndThePlayerHasTheFirstTurn()
        {
            PlayFromMenu();
            Run(0.2f);
            // Looked up 0.2 s after the battle manager exists, while the versus popup is still up.
            var popup = Object.FindObjectOfType<PregamePopup>();
            Assert.Equal(BattleConfiguration.Instance.PlayerB.Title, popup.OpponentName.text);
            Assert.Equal("BattleScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // No one has the turn while the popup shows.
            Assert.Null(Battle.CurrentPlayer);

            // popup is a Unity object, so == null turns true once it has been destroyed, not only
            // when the reference is null.
            RunUntil(() => popup == null, 3);
            Assert.Contains(Battle.PlayerB.SpineController.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationName, new[] { "win", "angry", "fear", "fun" });
            Assert.Null(Battle.CurrentPlayer);
            RunUntil(() => Battle.CurrentPlayer != null, 2);
            // Both fighters stand on the level's two spawn points, A on the first and B on the
            // second.
            Assert.Equal(new[] { Battle.Level.PlayersPositions[0], Battle.Level.PlayersPositions[1] },
                new[] { Battle.PlayerA.transform.position, Battle.PlayerB.transform.position });
            Assert.Same(Battle.PlayerA, Battle.CurrentPlayer);
            Assert.True(Battle.AimController.AbleToAttack);
            Assert.Equal("Player 1", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            var start = Log.Skip(_logStart).ToList();
            // Compares the positions of the first "Pre Game" and "Starting Battle" lines in the
            // log since the battle began.
            Assert.True(start.IndexOf("Pre Game") < start.IndexOf("Starting Battle"));
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void ADragAimsAndThrowsTheWeaponIntoTheBotAndTheBotThrowsBack()
        {
            StartBattle();
            var bot = Battle.PlayerB;
            // Fed straight into Input rather than through the host's drag command. The drag starts
            // at the centre and ends at the AimAtBot point.
            Input.FeedDrag(new Vector2(960, 540), AimAtBot());
            Run(0.35f);
            var aim = Battle.AimController;
            // The full-power reading depends on AimAtBot finding a hit at power 2, which uses the
            // 480 px drag.
            Assert.Equal("100%", aim.PowerText.text);
            // The angle label is ConvertedAngle with no decimals, followed by a degree sign.
            Assert.Equal($"{aim.ConvertedAngle:0}°", aim.AngleText.text);
            Assert.True(Battle.PlayerA.SpineController.IsAiming);
            Assert.Contains(aim.GetComponent<Trajectory>().TrajectoryPoints, p => p.activeSelf);

            // Fired separates a thrown projectile from one still held in the hand.
            RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.Fired), 1);
            Assert.Equal(CameraController.CameraState.TargetProjectile, Battle.CamControl.State);
            // The bot has lost health within 2 s of the throw and has fallen into ragdoll.
            RunUntil(() => bot.Health < bot.MaxHealth, 2);
            Assert.True(bot.SpineController.InRagdoll);

            // Both the battle configuration and the lasting statistics record one hit and no miss.
            // Headshots and bodyshots are summed, so either kind of hit passes.
            RunUntil(() => Battle.CurrentPlayer == bot, 6);
            Assert.Equal((1, 0), (BattleConfiguration.Instance.Hits, BattleConfiguration.Instance.Misses));
            var stats = StatisticsManager.Instance;
            Assert.Equal((1, 0), (stats.HeadshotsCount + stats.BodyshotsCount, stats.MissesCount));
            Assert.Equal("Player 2", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            Assert.False(aim.AbleToAttack);
            // The bot's own throw is recognised by AttackerIsBot. The turn must then come back to
            // player A.
            RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.Fired && p.AttackerIsBot), 8);
            RunUntil(() => Battle.CurrentPlayer == Battle.PlayerA, 8);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void AFatalityFinishesTheBotAndTheMenuPaysTheWinTwiceForAnAdOnTheThirdMatchOfTheSession()
        {
            // Two matches were played before, so this is the third overall.
            PlayFromMenu(matchesPlayed: 2);
            // Set after the boot so the battle counts as the third match of the session.
            StatisticsManager.Instance.CurrentSessionMatchesCount = 2;
            // Every reward is marked grabbed beforehand, so the gold check below sees only the
            // doubled win.
            foreach (var reward in GameManager.Instance.PlayerRewards.List) reward.IsGrabbed = true;
            // Gold before the battle. The final check adds twice the win to this value.
            var gold = Player.Instance.Gold;
            RunUntil(() => Battle.CurrentPlayer != null, 6);
            Assert.False(GameManager.Instance.MatchConfig.Player.Aim.IsAutoFatality);
            // With 1 health the next hit brings the bot down and starts the fatality phase instead
            // of ending the match.
            Battle.PlayerB.Health = 1;
            Drag(AimAtBot());
            RunUntil(() => Battle.InFatality, 12);
            Assert.Equal("Finish Him!", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            Assert.True(Battle.PlayerB.SpineController.IsOnFinishHim());
            // The first throw only opened the fatality. The finishing throw waits until aiming is
            // allowed again.
            RunUntil(() => Battle.AimController.AbleToAttack, 3);
            Drag(AimAtBot());
            RunUntil(() => Fatality.IsApplyFatality, 5);
            Assert.True(BattleConfiguration.Instance.Fatality);

            RunUntil(() => Menu<EndGameScreen>.Instance != null, 12);
            var screen = Menu<EndGameScreen>.Instance;
            // The first word of the end text is the amount won. "650 …" would parse as 650.
            var won = int.Parse(screen.EndText.text.Split(' ')[0]);
            Assert.Equal("You Won!", screen.TitleText.text);
            // The win lies between 600 and 700 plus the gold collected in the battle, and the
            // collected gold must be exactly 100.
            Assert.InRange(won, 600 + BattleManager.GoldCollected, 700 + BattleManager.GoldCollected);
            Assert.Equal(100, BattleManager.GoldCollected);
            // Wins 1 and a streak of 1. The matches count is 3: the two seeded ones plus this one.
            Assert.Equal((1, 3, 1), (StatisticsManager.Instance.WinsCount, StatisticsManager.Instance.MatchesCount, StatisticsManager.Instance.WinStreakNumber));
            RunUntil(() => screen.SkipButton.activeSelf, 3);
            Tap("DoubleGoldButton");
            // Doubling pays the whole win twice over, measured from the gold before the battle.
            RunUntil(() => Player.Instance.Gold == gold + 2 * won, 1);
            Assert.NotNull(Menu<MainMenuScreen>.Instance);
            // screen is a destroyed Unity object, so it compares equal to null.
            Assert.True(screen == null);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void AWonBattleAnnouncesTheFirstWinOnTheEndScreenPaysItOnceAndTheNextRewardFollows()
        {
            StartBattle();
            var gold = Player.Instance.Gold;
            // Ends the battle as a win at once, with no throw.
            Battle.EndGame(true);
            // Searched again on each call, because each announcement is a separate object.
            GotAchivementAnnouncer Shown() => Object.FindObjectOfType<GotAchivementAnnouncer>();
            RunUntil(() => Shown() != null, 8);
            Assert.NotNull(Shown().GetComponentInParent<EndGameScreen>());
            // The first win is announced inside the end screen. Its reward is marked grabbed and
            // its 100 gold is paid.
            Assert.Equal(("First Blood", "+100"), (Shown().HeaderText.text, Shown().CoinsText.text));
            Assert.True(CustomPlayerPrefs.GetBool("reward_first_win_is_grabbed"));
            Assert.Equal(gold + 100, Player.Instance.Gold);
            // The next reward follows the first. After 6 more seconds no announcer is left, and
            // the gold is up by 200 in total, so each reward was paid once.
            RunUntil(() => Shown()?.HeaderText.text == "Shot Spree", 6);
            Run(6);
            Assert.Null(Shown());
            Assert.Equal(gold + 200, Player.Instance.Gold);
            Assert.Empty(BattleErrors);
        }

        /// <summary>The player's throw falls short, and the bot, aiming without error, hits the player who has 1 health left.</summary>
        void LoseTheNextHit()
        {
            Battle.PlayerA.Health = 1;
            Battle.PlayerB.GetComponent<BotAI>().BotDifficulty = 1;
            // A pull of (−100, −100) from the centre is about 141 px. By the formula in AimAtBot
            // that gives a power of about 0.2 + 141/240 ≈ 0.79 at 45°, too short to reach the bot.
            Drag(new Vector2(860, 440));
            // Up to 15 s for the bot's reply to bring player A to 0 health.
            RunUntil(() => Battle.PlayerA.Health <= 0, 15);
        }

        [Theory]
        [InlineData("WatchAdButton", 0)]
        [InlineData("BuyButton", 300)]
        public void ALostBattleOffersASecondChanceForAnAdOrForGold(string button, int price)
        {
            StartBattle();
            LoseTheNextHit();
            var offer = Battle.BattleUI.EndScreen;
            RunUntil(() => offer.gameObject.activeSelf, 6);
            // A little over a second later the counter shows the timeout minus one, so it counts
            // down in whole seconds from SecondChanceTimeout.
            Run(1.1f);
            Assert.Equal($"{GameManager.Instance.Config.GameSettings.SecondChanceTimeout - 1}", offer.CounterText.text);
            var gold = Player.Instance.Gold;
            Tap(button);
            RunUntil(() => Battle.CurrentPlayer == Battle.PlayerA, 1);
            // The ad costs no gold. Buying costs 300, which is the price given with each case.
            Assert.Equal(gold - price, Player.Instance.Gold);
            Assert.False(offer.gameObject.activeSelf);
            // A second chance brings the player back with 40 health. The bot's difficulty drops to
            // the match config's value for after a second chance.
            Assert.Equal(40, Battle.PlayerA.Health);
            Assert.Equal(GameManager.Instance.MatchConfig.Bot.DifficultyAfterSecondChance, Battle.PlayerB.GetComponent<BotAI>().BotDifficulty);
            Assert.True(Battle.AimController.AbleToAttack);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void RefusingTheSecondChanceLetsTheBotFinishThePlayerAndTheMenuShowsTheLoss()
        {
            PlayFromMenu();
            RunUntil(() => Battle.CurrentPlayer != null, 6);
            LoseTheNextHit();
            RunUntil(() => Battle.BattleUI.EndScreen.gameObject.activeSelf, 6);
            Tap("SurrenderButton");
            // Checked right after the tap with no time run, so surrendering puts player A into the
            // finish-him state at once.
            Assert.True(Battle.PlayerA.SpineController.IsOnFinishHim());
            RunUntil(() => Battle.CurrentPlayer == Battle.PlayerB && Battle.InFatality, 3);
            RunUntil(() => Battle.GameEnded, 10);
            Assert.True(Fatality.IsApplyFatality);
            // Here the bot applies the fatality and the configuration's Fatality stays false.
            // After the player's own fatality in the win test it is true.
            Assert.False(BattleConfiguration.Instance.Fatality);

            RunUntil(() => Menu<EndGameScreen>.Instance != null, 12);
            Assert.Equal("You Lost!", Menu<EndGameScreen>.Instance.TitleText.text);
            // A loss resets the win streak to 0 and counts one loss with no win.
            Assert.Equal((0, 1, 0), (StatisticsManager.Instance.WinsCount, StatisticsManager.Instance.LosesCount, StatisticsManager.Instance.WinStreakNumber));
            Assert.False(BattleConfiguration.Instance.PlayerWon);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void AMissedFatalityCountsDownToTryAgainAndAnAdGivesAnotherTry()
        {
            // With two matches played the match config gives a manual fatality, which the next
            // line checks.
            StartBattle(matchesPlayed: 2);
            Assert.False(GameManager.Instance.MatchConfig.Player.Aim.IsAutoFatality);
            Battle.PlayerB.Health = 1;
            Drag(AimAtBot());
            RunUntil(() => Battle.InFatality && Battle.AimController.AbleToAttack, 14);
            // The same short pull as in LoseTheNextHit, so the fatality throw misses.
            Drag(new Vector2(860, 440));
            var again = Battle.BattleUI.TryFatalityAgainScreen;
            RunUntil(() => again.gameObject.activeSelf, 6);
            // The try-again counter starts at 7 and reads 6 a little over a second later.
            Assert.Equal("7", again.CounterText.text);
            Run(1.1f);
            Assert.Equal("6", again.CounterText.text);
            Tap("TryAgainButton");
            // again is destroyed within 1 s of the tap, so the Unity null comparison succeeds.
            RunUntil(() => again == null, 1);
            Assert.Equal("Finish Him!", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            RunUntil(() => Battle.AimController.AbleToAttack, 3);
            // Records that the player took a second try at the fatality.
            Assert.True(Battle.WasTryFinishFatality);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void ATapInFlightSplitsTheKatanaAndTheTurnWaitsForEveryPiece()
        {
            StartBattle(player: "z_samurai");
            Projectile[] Flying() => Object.FindObjectsOfType<Projectile>().Where(p => p.Fired).ToArray();

            // A pull of (−300, −300), about 424 px, gives a power near 0.2 + 424/240 ≈ 1.97 at
            // 45°.
            Drag(new Vector2(660, 240));
            RunUntil(() => Flying().Length == 1, 1);
            Run(0.3f);
            // A drag that starts and ends at the same corner point is a tap, made 0.3 s into the
            // flight.
            Input.FeedDrag(new Vector2(100, 100), new Vector2(100, 100), 1);
            Run(0.1f);
            // The katana is replaced by three flying pieces, each using the cutlass weapon data.
            Assert.Equal(3, Flying().Length);
            Assert.All(Flying(), p => Assert.Equal("cutlass", p.WeaponData.name));
            // The turn stays with player A while any piece flies, and passes to the bot only after
            // all have landed.
            RunUntil(() => Flying().Length == 0, 6);
            Assert.Same(Battle.PlayerA, Battle.CurrentPlayer);
            RunUntil(() => Battle.CurrentPlayer == Battle.PlayerB, 6);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void TheFirstStartIsATutorialWithAGuideAndAHintAndItsEndLeadsToTheSecondStep()
        {
            // No setup, so TutorialStarted is unset and the boot goes straight into the tutorial
            // battle.
            Boot(12);
            RunUntil(() => Battle != null && Battle.CurrentPlayer != null, 8);
            Assert.Equal(BattleTypeEnum.Tutorial, BattleConfiguration.Instance.BattleType);
            Assert.False(Battle.BattleUI.PauseButton.activeSelf);
            var hint = Object.FindObjectOfType<TutorialPanel>().GetComponent<CanvasGroup>();
            // The hint is fully visible before the drag and fades to 0 once the drag is under way.
            Assert.Equal(1, hint.alpha);
            var aim = Battle.AimController;
            RunUntil(() => aim.TutorialTrajectory.gameObject.activeSelf, 2);

            Battle.PlayerB.Health = 1;
            // A 480 px pull straight against the best shot's direction, the same length AimAtBot
            // uses for full power.
            Input.FeedDrag(new Vector2(960, 540), new Vector2(960, 540) - (Vector2)aim.BestShot.normalized * 480);
            Run(0.35f);
            Assert.Equal(0, hint.alpha);
            // The trajectory turns green when aimed along the best shot.
            Assert.Equal(Color.green, aim.GetComponent<Trajectory>().Color);
            RunUntil(() => Battle.InFatality && aim.AbleToAttack, 14);
            Drag(AimAtBot());
            RunUntil(() => Menu<EndGameScreen>.Instance != null, 16);
            Assert.True(Menu<EndGameScreen>.Instance.OpenFirstChestButton.activeSelf);
            // The tutorial battle counts as the first match.
            Assert.Equal(1, StatisticsManager.Instance.MatchesCount);

            // Reset so the later checks look only at lines after the chest.
            _logStart = Log.Count;
            // Tap returns a line naming what it tapped.
            Assert.Equal("tapped OpenFirstChestButton", Tap("OpenFirstChestButton"));
            RunUntil(() => StatisticsManager.Instance.ChestsOpened == 1, 8);
            var won = Object.FindObjectOfType<ChestPopup>().WinningItem;
            int gold = Player.Instance.Gold;
            Tap("ChestPopup.OnClickClaim");
            // The gold rises only when the chest's item is gold, and then by that item's value.
            Assert.Equal(gold + (won.ItemType == ItemType.Gold ? won.Value : 0), Player.Instance.Gold);
            RunUntil(() => Battle != null && Battle.CurrentPlayer != null, 8);
            Assert.True(BattleConfiguration.Instance.IsTutorial);
            // The log must show that the second tutorial step started.
            Assert.Contains(Log.Skip(_logStart), l => l.EndsWith("Start tutorial step 2"));
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void PauseStopsTheBattleTheDistancePanelShowsTheBotAndLeavingGoesBackToTheMenu()
        {
            StartBattle();
            // A streak of 3 is seeded so the test can see leaving the battle reset it to 0.
            StatisticsManager.Instance.WinStreakNumber = 3;
            var distance = Object.FindObjectOfType<DistanceToEnemy>();
            RunUntil(() => distance.DistancePanel.gameObject.activeSelf, 2);
            // The distance reads as whole digits followed by " m".
            Assert.Matches(@"^\d+ m$", distance.DistanceText.text);
            // Tapping the panel turns the camera to the bot. After 2.6 s it is back on player A,
            // inside the level's camera bounds.
            Tap("DistancePanel");
            Assert.Same(Battle.PlayerB, Battle.CamControl.TargetCharacter);
            Run(2.6f);
            Assert.Same(Battle.PlayerA, Battle.CamControl.TargetCharacter);
            var camera = Battle.CamControl.transform.position;
            var rect = Battle.Level.CameraRect;
            Assert.InRange(camera.x, rect.xMin, rect.xMax);
            Assert.InRange(camera.y, rect.yMin, rect.yMax);

            Tap("PauseButton");
            // A pause sets the time scale to 0, so a drag during the pause must not throw.
            Assert.Equal(0, Time.timeScale);
            Drag(new Vector2(700, 300));
            // DoesNotContain compares whole log lines, so it checks that no line is exactly
            // "Fire".
            Assert.DoesNotContain("Fire", Log.Skip(_logStart));
            Tap("ResumeButton");
            Assert.Equal(1, Time.timeScale);
            Assert.True(Battle.AimController.AbleToAttack);

            Tap("PauseButton");
            Tap("ExitButton");
            // Leaving from the pause menu restores the time scale to 1. It marks the game as left,
            // resets the streak and returns to the main menu within 1 s.
            Assert.Equal(1, Time.timeScale);
            Assert.True(BattleConfiguration.Instance.GameLeft);
            Assert.Equal(0, StatisticsManager.Instance.WinStreakNumber);
            RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu", 1);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void ATurnEndsWhenNoProjectileIsLeftAndAThrowThatHitNothingIsAMiss()
        {
            StartBattle();
            var weapon = Battle.PlayerA._settings.WeaponData;
            // Two projectiles are spawned by hand, 50 units up with no velocity.
            var first = Projectile.CreateProjectile(weapon, new Vector3(0, 50), Vector3.zero);
            var second = Projectile.CreateProjectile(weapon, new Vector3(1, 50), Vector3.zero);
            Battle.StartWaiting();
            Battle.ProjectileFired(first, true);
            Battle.ProjectileFired(second);
            // With one of the two still counted the turn stays with player A. The second removal
            // ends it.
            Battle.RemoveProjectile();
            Run(1.5f);
            Assert.Same(Battle.PlayerA, Battle.CurrentPlayer);
            Battle.RemoveProjectile();
            Run(1.5f);
            Assert.Same(Battle.PlayerB, Battle.CurrentPlayer);
            // Two projectiles that hit nothing count as a single miss, so misses are counted per
            // throw, not per projectile.
            Assert.Equal((0, 1), (BattleConfiguration.Instance.Hits, BattleConfiguration.Instance.Misses));
        }

        [Fact]
        public void ATieIsALossThatOffersOneSecondChanceAndTheNextLossGoesToTheBotsFatality()
        {
            StartBattle();
            // Nobody is down at the start, so there is no end of game.
            Assert.False(Battle.CheckForEndGame());
            // Both at 0 is a tie, which the battle treats as the player's loss.
            Battle.PlayerA.Health = Battle.PlayerB.Health = 0;
            // The first check opens the second-chance offer and does not yet put player A into
            // finish-him.
            Assert.True(Battle.CheckForEndGame());
            Assert.True(Battle.BattleUI.EndScreen.gameObject.activeSelf);
            Assert.False(Battle.PlayerA.SpineController.IsOnFinishHim());
            // A second check without a revive sends player A to the bot's fatality. After 2.1 s
            // the bot has the turn in the fatality phase.
            Assert.True(Battle.CheckForEndGame());
            Assert.True(Battle.PlayerA.SpineController.IsOnFinishHim());
            Assert.Equal("Finish Him!", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            Run(2.1f);
            Assert.True(Battle.InFatality);
            Assert.Same(Battle.PlayerB, Battle.CurrentPlayer);
        }

        [Fact]
        public void ContactHeadshotAndSplashDamageFollowTheWeaponAndTheBotsFlatRates()
        {
            StartBattle();
            var bottle = Resources.Load<WeaponData>("Weapons/bottle");
            // At the lowest contact velocity the damage is ContactDamage.x. Above the highest (+5)
            // it stays at ContactDamage.y.
            Assert.Equal(bottle.ContactDamage.x, bottle.GetContactDamage(bottle.ContactDamageVelocity.x));
            Assert.Equal(bottle.ContactDamage.y, bottle.GetContactDamage(bottle.ContactDamageVelocity.y + 5));
            // After two bounces the top damage is divided by 2 × BounceDamageReduction.
            Assert.Equal(bottle.ContactDamage.y / (2 * bottle.BounceDamageReduction), bottle.GetContactDamage(bottle.ContactDamageVelocity.y, 2));
            Assert.Equal(bottle.HeadshotDamage.y, bottle.GetHeadshotDamage(bottle.ContactDamageVelocity.y));

            var a = Battle.PlayerA;
            var b = Battle.PlayerB;
            var near = b.transform.position + Vector3.right * bottle.SplashDamageRadius / 2;
            b.GetComponent<CharacterHitbox>().SplashDamage(near, a._settings, bottle);
            // Splash at half the radius costs the ceiling of that distance's damage, so 7.2 would
            // take 8 health.
            Assert.Equal(b.MaxHealth - Mathf.CeilToInt(bottle.GetSplashDamage(bottle.SplashDamageRadius / 2)), b.Health);
            Assert.Equal(1, Battle.ThrowInfo.Hits);
            a.GetComponent<CharacterHitbox>().SplashDamage(a.transform.position, b._settings, bottle);
            // The bot's splash on player A costs the bot's flat SplashDamageRate rather than the
            // weapon's falloff. It leaves the player's throw hit count at 1.
            Assert.Equal(a.MaxHealth - GameManager.Instance.MatchConfig.Bot.SplashDamageRate, a.Health);
            Assert.Equal(1, Battle.ThrowInfo.Hits);
        }

        [Fact]
        public void TheBotStartsAtItsOpponentsDifficultyAndGetsSharperEachTurn()
        {
            Host.Scenes.Register();
            Engine.Reset(DataFolder);
            // A debug tournament configuration supplies the opponent instead of the hand-filled
            // players of StartBattle.
            var opponent = BattleConfiguration.CreateDebugTournamentConfiguration().Tournament.CurrentOpponent;
            Engine.LoadScene("BattleScene");
            RunUntil(() => Battle.CurrentPlayer != null, 2);
            var bot = Battle.PlayerB.GetComponent<BotAI>();
            var settings = GameManager.Instance.Config.GameSettings;
            Assert.Equal(opponent.Difficulty, bot.BotDifficulty);

            bot.StartTurn();
            // One turn adds BotDifficultyBattleRamp, compared to 4 decimal places.
            Assert.Equal(opponent.Difficulty + settings.BotDifficultyBattleRamp, bot.BotDifficulty, 4);
            for (int turn = 0; turn < 10; turn++) bot.StartTurn();
            // Ten more turns leave the difficulty at 1, so it never goes above 1.
            Assert.Equal(1, bot.BotDifficulty);
            bot.SecondChanceGiven();
            Assert.Equal(GameManager.Instance.MatchConfig.Bot.DifficultyAfterSecondChance, bot.BotDifficulty);
            BattleConfiguration.Instance.IsTutorial = true;
            bot.StartTurn();
            // In a tutorial a new turn sets the tutorial difficulty, whatever the value was
            // before.
            Assert.Equal(settings.BotTutorialDifficulty, bot.BotDifficulty);
        }

        [Fact]
        public void WithTimedTurnsAnIdleFatalityIsCheckedOncePerTurnTime()
        {
            StartBattle(matchesPlayed: 2);
            Battle.LimitMoveTime = true;
            Battle.PlayerB.Health = 1;
            Drag(AimAtBot());
            RunUntil(() => Battle.InFatality && Battle.AimController.AbleToAttack, 14);
            int logged = Log.Count;
            // Runs for a full move time plus 2.5 s. "Ending game" must appear exactly once, with
            // the try-again screen showing.
            Run(Battle.MoveTime + 2.5f);
            Assert.Single(Log.Skip(logged), l => l == "Ending game");
            Assert.True(Battle.BattleUI.TryFatalityAgainScreen.gameObject.activeSelf);
        }

        [Fact]
        public void ABotWhoseSweepMeetsNoTargetThrowsAtItsLastAngle()
        {
            StartBattle();
            var bot = Battle.PlayerB.GetComponent<BotAI>();
            // The bot's sweep is narrowed to 5 degrees.
            bot.EndAngle = bot.StartAngle + 5;
            Drag(new Vector2(860, 440));
            // The bot still throws within 16 s.
            RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.Fired && p.AttackerIsBot), 16);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void AHeadHitPushesTheHeadByAHundredthOfTheHit()
        {
            StartBattle();
            var bot = Battle.PlayerB.SpineController;
            bot.Ragdoll("head", Battle.PlayerB.transform.position + 2 * Vector3.up, new Vector2(20, -5));
            var head = bot.transform.Find("RagdollRoot/head").GetComponent<Rigidbody2D>();
            // The expected velocity is a hundredth of (70, −0.25) divided by the head's mass. A
            // mass of 2 would give (0.35, −0.00125).
            Assert.Equal(0.01f * new Vector2(70, -0.25f) / head.mass, head.velocity);
        }

        /// <summary>
        /// Wraps Engine.RunUntil and then asserts the condition. A timeout fails the test with the
        /// number of seconds, where the helpers' direct Engine.RunUntil calls do not fail.
        /// </summary>
        void RunUntil(Func<bool> condition, float seconds)
        {
            Engine.RunUntil(condition, seconds);
            Assert.True(condition(), "not reached in " + seconds + " s");
        }
    }
}
