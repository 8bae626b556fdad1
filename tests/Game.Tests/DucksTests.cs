using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class DucksTests : GameTest
    {
        static DucksManager Ducks => Object.FindObjectOfType<DucksManager>();
        static DuckEnemy[] Flying => Object.FindObjectsOfType<DuckEnemy>();
        int _logStart;
        IEnumerable<string> RoundErrors => Log.Skip(_logStart).Where(l => l.StartsWith("Exception") || l.StartsWith("Error"));

        void RunUntil(Func<bool> condition, float seconds)
        {
            Engine.RunUntil(condition, seconds);
            Assert.True(condition(), "not reached in " + seconds + " s");
        }

        /// <summary>A player past the tutorial with ducks unlocked presses Birds, then Play on the character selection.</summary>
        void PlayDucksFromMenu()
        {
            Boot(12, () =>
            {
                CustomPlayerPrefs.SetBool("TutorialStarted", true);
                StatisticsManager.Instance.MatchesCount = 2;
                StatisticsManager.Instance.WinsCount = StatisticsManager.Instance.OldWinsCount = 5;
            });
            _logStart = Log.Count;
            Tap("BirdsButton");
            Run(0.5f);
            Tap("CharacterSelectionScreen.OnPlayPressed");
            RunUntil(() => Ducks != null && Ducks.PlayerObject != null, 1);
            Run(0.1f);
        }

        /// <summary>Builds the scene with no menu before it (the debug configuration).</summary>
        void StartScene(string scene)
        {
            Host.Scenes.Register();
            Engine.Reset(DataFolder);
            _logStart = Log.Count;
            Engine.LoadScene(scene);
            Run(0.1f);
        }

        /// <summary>A drag up and to the right; once the weapon flies, the duck stops just ahead of it on its path.</summary>
        static void ThrowAt(DuckEnemy duck)
        {
            Input.FeedDrag(new Vector2(960, 540), new Vector2(760, 300));
            Projectile flying = null;
            Engine.RunUntil(() => (flying = Object.FindObjectsOfType<Projectile>().FirstOrDefault(p => p.Fired)) != null, 2);
            duck.MovementType = DuckMovement.Linear;
            duck.Direction = 0;
            duck.transform.position = flying.transform.position + (Vector3)flying.GetComponent<Rigidbody2D>().velocity * 0.1f;
        }

        [Fact]
        public void AThrowKillsADuckAndAfterTheSecondTimeoutTheMenuPaysPerDuck()
        {
            PlayDucksFromMenu();
            var ducks = Ducks;
            Assert.Equal("DucksScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("ducks_field", BattleConfiguration.Instance.Level.Name);
            Assert.Equal("1:00", ducks.TimerText.text);
            Assert.NotNull(Object.FindObjectOfType<TutorialDuckPanel>());
            Run(1.6f);
            Assert.Empty(Flying);
            RunUntil(() => Flying.Length > 0, 2);

            var duck = Flying[0];
            var config = duck.Config;
            var gold = Player.Instance.Gold;
            ThrowAt(duck);
            var seconds = ducks.SecondsLeft;
            RunUntil(() => ducks.Score == 1, 1);
            Assert.True(duck == null);
            Assert.Equal("Count: 1", ducks.ScoreText.text);
            Assert.Equal(config.Gold, DucksManager.GoldCollected);
            Assert.Equal(gold, Player.Instance.Gold);
            Assert.InRange(ducks.SecondsLeft - seconds, config.Time - 1, config.Time);
            Assert.Equal(1, PlayerRewardManager.Instance.GetKilledDucksNumber());
            Assert.True(TutorialDuckPanel.IsDuckTutorialShowed);
            Assert.Null(Object.FindObjectOfType<TutorialDuckPanel>());

            ducks.SecondsLeft = 0.05f;
            RunUntil(() => ducks.EndScreen.gameObject.activeSelf, 0.2f);
            Assert.True(ducks.GamePaused);
            Tap("BuyButton");
            Assert.False(ducks.GamePaused);
            Assert.True(ducks.AimController.AbleToAttack);
            Assert.Equal(gold - 300, Player.Instance.Gold);
            Assert.InRange(ducks.SecondsLeft, 29, 30);

            ducks.SecondsLeft = 0.05f;
            RunUntil(() => Menu<EndGameScreen>.Instance != null, 2);
            Assert.True(BattleConfiguration.Instance.PlayerWon);
            var pay = GameManager.Instance.Config.GameSettings.GoldPerDuck + config.Gold;
            Assert.Equal($"+{pay} Gold", Menu<EndGameScreen>.Instance.EndText.text);
            RunUntil(() => Menu<EndGameScreen>.Instance.SkipButton.activeSelf, 4);
            Tap("SkipButton");
            Assert.Equal(gold - 300 + pay, Player.Instance.Gold);
            Assert.Empty(RoundErrors);
        }
    }
}
