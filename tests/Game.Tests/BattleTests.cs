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

        /// <summary>The host's drag: from the screen centre away from the shot, as far as full power needs.</summary>
        static void Drag(Vector2 shot, float pixels = 480)
        {
            var to = new Vector2(960, 540) - shot.normalized * pixels;
            Host.Program.Execute(new[] { "drag", "960", "540", to.x.ToString(), to.y.ToString() }, TextWriter.Null);
        }

        /// <summary>The full-power shot at the bot's head that the game's tutorial guide finds.</summary>
        static Vector2 ShotAtHead()
        {
            var aim = Battle.AimController;
            aim.FindBestShotInit();
            while (aim.BestShot == Vector3.zero && aim.TutotialAngle > 0) aim.FindBestShot();
            return aim.BestShot;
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
            var shot = ShotAtHead();
            var to = new Vector2(960, 540) - shot.normalized * 480;
            Input.FeedDrag(new Vector2(960, 540), to);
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

        static void RunUntil(Func<bool> condition, float seconds)
        {
            Engine.RunUntil(condition, seconds);
            Assert.True(condition(), "not reached in " + seconds + " s");
        }
    }
}
