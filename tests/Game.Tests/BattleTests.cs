using System;
using System.Collections.Generic;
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
        static BattleManager Battle => BattleManager.Instance;
        int _logStart;

        /// <summary>Errors logged since the battle began (the menu's own are not the battle's).</summary>
        IEnumerable<string> BattleErrors => Log.Skip(_logStart).Where(l => l.StartsWith("Exception") || l.StartsWith("Error"));

        /// <summary>Boots to the menu (the matches played so far saved), presses Play and Play again on the character selection.</summary>
        void PlayFromMenu(int matchesPlayed = 0)
        {
            Boot(12, () =>
            {
                CustomPlayerPrefs.SetBool("TutorialStarted", true);
                StatisticsManager.Instance.MatchesCount = matchesPlayed;
            });
            _logStart = Log.Count;
            Tap("PlayButton");
            Run(0.5f);
            Tap("CharacterSelectionScreen.OnPlayPressed");
            Engine.RunUntil(() => Battle != null, 1);
        }

        /// <summary>Loads the battle scene straight away, rastaman against drunkie, and runs to the first turn.</summary>
        void StartBattle(bool tutorial = false)
        {
            Host.Scenes.Register();
            Engine.Reset(DataFolder);
            var conf = BattleConfiguration.Instance;
            var settings = Resources.Load<GameSettings>("GameSettings");
            conf.Level = Resources.Load<LevelsSettings>("Levels").Levels[0];
            conf.PlayerA = settings.GetCharacter("z_rastaman");
            conf.PlayerB = settings.GetCharacter("z_drunkie");
            conf.BattleType = tutorial ? BattleTypeEnum.Tutorial : BattleTypeEnum.Battle;
            conf.IsTutorial = tutorial;
            _logStart = Log.Count;
            Engine.LoadScene("BattleScene");
            Engine.RunUntil(() => Battle.CurrentPlayer != null, 2);
        }

        /// <summary>The host's drag from the screen centre.</summary>
        static void Drag(Vector2 to) =>
            Host.Program.Execute(new[] { "drag", "960", "540", to.x.ToString(), to.y.ToString() }, TextWriter.Null);

        /// <summary>
        /// Where a player drags to, pulling back against the throw: the first arc from the weapon, at full power or else
        /// weaker, that meets the bot before the level (a drag of d pixels gives the power 0.2 + d / 240).
        /// </summary>
        static Vector2 AimAtBot()
        {
            var aim = Battle.AimController;
            var from = (Vector2)Battle.CurrentPlayer.SpineController.WeaponOrigin.position;
            var target = Battle.OtherPlayer;
            int mask = 1 << LayerMask.NameToLayer("Level") | 1 << LayerMask.NameToLayer("Characters");
            foreach (var power in new[] { 2f, 1.5f, 1f })
                for (float angle = 5; angle < 85; angle += 0.5f)
                {
                    var dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
                    for (float t = 0; t < 5; t += 0.01f)
                    {
                        var hit = Physics2D.OverlapCircle(from + aim.ForceMult * power * dir * t + 0.5f * Physics2D.gravity * t * t, 0.2f, mask);
                        if (hit == null) continue;
                        if (hit.GetComponentInParent<Character>() == target) return new Vector2(960, 540) - dir * (power == 2 ? 480 : (power - 0.2f) * 240);
                        break;
                    }
                }
            throw new InvalidOperationException("no arc meets the bot");
        }

        [Fact]
        public void PlayShowsTheVersusPopupThenTheBotGreetsAndThePlayerHasTheFirstTurn()
        {
            PlayFromMenu();
            Run(0.2f);
            var popup = Object.FindObjectOfType<PregamePopup>();
            Assert.Equal(BattleConfiguration.Instance.PlayerB.Title, popup.OpponentName.text);
            Assert.Equal("BattleScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Null(Battle.CurrentPlayer);

            RunUntil(() => Battle.CurrentPlayer != null, 6);
            Assert.True(popup == null);
            Assert.Equal(new[] { Battle.Level.PlayersPositions[0], Battle.Level.PlayersPositions[1] },
                new[] { Battle.PlayerA.transform.position, Battle.PlayerB.transform.position });
            Assert.Same(Battle.PlayerA, Battle.CurrentPlayer);
            Assert.True(Battle.AimController.AbleToAttack);
            Assert.Equal("Player 1", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            var start = Log.Skip(_logStart).ToList();
            Assert.True(start.IndexOf("Pre Game") < start.IndexOf("Starting Battle"));
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void ADragAimsAndThrowsTheWeaponIntoTheBotAndTheBotThrowsBack()
        {
            StartBattle();
            var bot = Battle.PlayerB;
            Input.FeedDrag(new Vector2(960, 540), AimAtBot());
            Run(0.35f);
            var aim = Battle.AimController;
            Assert.Equal("100%", aim.PowerText.text);
            Assert.Equal($"{aim.ConvertedAngle:0}°", aim.AngleText.text);
            Assert.True(Battle.PlayerA.SpineController.IsAiming);
            Assert.Contains(aim.GetComponent<Trajectory>().TrajectoryPoints, p => p.activeSelf);

            RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.Fired), 1);
            Assert.Equal(CameraController.CameraState.TargetProjectile, Battle.CamControl.State);
            RunUntil(() => bot.Health < bot.MaxHealth, 2);
            Assert.True(bot.SpineController.InRagdoll);

            RunUntil(() => Battle.CurrentPlayer == bot, 6);
            Assert.Equal((1, 0), (BattleConfiguration.Instance.Hits, BattleConfiguration.Instance.Misses));
            Assert.Equal("Player 2", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            Assert.False(aim.AbleToAttack);
            RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.Fired && p.AttackerIsBot), 8);
            RunUntil(() => Battle.CurrentPlayer == Battle.PlayerA, 8);
            Assert.Empty(BattleErrors);
        }

        [Fact]
        public void AFatalityFinishesTheBotAndTheMenuPaysTheWin()
        {
            PlayFromMenu(matchesPlayed: 1);
            RunUntil(() => Battle.CurrentPlayer != null, 6);
            Battle.PlayerB.Health = 1;
            Drag(AimAtBot());
            RunUntil(() => Battle.InFatality, 8);
            Assert.Equal("Finish Him!", Battle.BattleUI.CurrentPlayerPanel.PlayerText.text);
            Assert.True(Battle.PlayerB.SpineController.IsOnFinishHim());
            RunUntil(() => Battle.AimController.AbleToAttack, 3);
            Drag(AimAtBot());
            RunUntil(() => Fatality.IsApplyFatality, 5);
            Assert.True(BattleConfiguration.Instance.Fatality);

            RunUntil(() => Menu<EndGameScreen>.Instance != null, 12);
            var screen = Menu<EndGameScreen>.Instance;
            var gold = Player.Instance.Gold;
            var won = int.Parse(screen.EndText.text.Split(' ')[0]);
            Assert.Equal("You Won!", screen.TitleText.text);
            Assert.InRange(won, 600 + BattleManager.GoldCollected, 700 + BattleManager.GoldCollected);
            Assert.Equal(100, BattleManager.GoldCollected);
            Assert.Equal((1, 2, 1), (StatisticsManager.Instance.WinsCount, StatisticsManager.Instance.MatchesCount, StatisticsManager.Instance.WinStreakNumber));
            RunUntil(() => screen.SkipButton.activeSelf, 3);
            Tap("SkipButton");
            Assert.Equal(gold + won, Player.Instance.Gold);
            Run(0.1f);
            Assert.NotNull(Menu<MainMenuScreen>.Instance);
            Assert.True(screen == null);
            Assert.Empty(BattleErrors);
        }

        void RunUntil(Func<bool> condition, float seconds)
        {
            Engine.RunUntil(condition, seconds);
            if (!condition()) File.WriteAllLines("/tmp/scratch/fail.txt", Log.Skip(_logStart).Where(l => !l.StartsWith("Amplitude")));
            Assert.True(condition(), "not reached in " + seconds + " s");
        }
    }
}
