/*
 * Plays the ducks and boxes modes end to end, from the menu and from a scene loaded with no menu
 * before it, and checks the rules of a round: kills, timers and the second-chance offer, pay at
 * the end, waves and spawning, exploding boxes, and the end analytics. PlayDucksFromMenu and
 * StartScene both set _logStart just before the round begins, so RoundErrors ignores boot output.
 * ThrowAt and AimAt make throws hit: ThrowAt moves a duck into a fired weapon's path, and AimAt
 * searches for a drag whose arc meets the boxes.
 */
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
        /// <summary>
        /// Log index where the current round began; every helper that starts a round sets it before
        /// play.
        /// </summary>
        int _logStart;
        IEnumerable<string> RoundErrors => Log.Skip(_logStart).Where(l => l.StartsWith("Exception") || l.StartsWith("Error"));

        /// <summary>
        /// Unlike Engine.RunUntil on its own, this asserts the condition afterwards, so a timeout
        /// fails the test and names the seconds allowed.
        /// </summary>
        void RunUntil(Func<bool> condition, float seconds)
        {
            Engine.RunUntil(condition, seconds);
            Assert.True(condition(), "not reached in " + seconds + " s");
        }

        /// <summary>A player past the tutorial with ducks unlocked presses Birds, then Play on the character selection.</summary>
        void PlayDucksFromMenu()
        {
            // This setup runs inside Boot, before the menu opens: the tutorial is marked started,
            // and the player gets two matches and five wins, with the old wins count equal to the
            // current one.
            Boot(12, () =>
            {
                CustomPlayerPrefs.SetBool("TutorialStarted", true);
                StatisticsManager.Instance.MatchesCount = 2;
                StatisticsManager.Instance.WinsCount = StatisticsManager.Instance.OldWinsCount = 5;
            });
            // The round starts here, after boot, so boot's log lines stay out of RoundErrors.
            _logStart = Log.Count;
            Tap("BirdsButton");
            Run(0.5f);
            // The round is ready once DucksManager exists with its player object; a further 0.1 s
            // lets it begin.
            Tap("CharacterSelectionScreen.OnPlayPressed");
            RunUntil(() => Ducks != null && Ducks.PlayerObject != null, 1);
            Run(0.1f);
        }

        /// <summary>Builds the scene with no menu before it (the debug configuration).</summary>
        void StartScene(string scene, Action before = null)
        {
            // The before action runs after the reset and before the scene loads, so the scene sees
            // the values it sets.
            Host.Scenes.Register();
            Engine.Reset(DataFolder);
            before?.Invoke();
            _logStart = Log.Count;
            Engine.LoadScene(scene);
            // The scene counts as built once any Character exists.
            RunUntil(() => Object.FindObjectOfType<Character>() != null, 1);
        }

        /// <summary>A drag up and to the right; once the weapon flies, the duck stops just ahead of it on its path.</summary>
        static Projectile ThrowAt(DuckEnemy duck)
        {
            Input.FeedDrag(new Vector2(960, 540), new Vector2(760, 300));
            Projectile flying = null;
            // The assignment inside the lambda keeps the first Projectile whose Fired is set; the
            // wait lasts at most 2 s.
            Engine.RunUntil(() => (flying = Object.FindObjectsOfType<Projectile>().FirstOrDefault(p => p.Fired)) != null, 2);
            // A linear duck with Direction 0 stays where it is placed.
            duck.MovementType = DuckMovement.Linear;
            duck.Direction = 0;
            // Places the duck where the weapon will be 0.1 s later at its current velocity; a
            // velocity of (10, 15) puts it 1 unit right and 1.5 up.
            duck.transform.position = flying.transform.position + (Vector3)flying.GetComponent<Rigidbody2D>().velocity * 0.1f;
            return flying;
        }

        [Fact]
        public void AThrowKillsADuckAndAfterTheSecondTimeoutTheMenuPaysPerDuck()
        {
            // The round opens in ducks_field with a 1:00 timer and the tutorial panel.
            PlayDucksFromMenu();
            var ducks = Ducks;
            Assert.Equal("DucksScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("ducks_field", BattleConfiguration.Instance.Level.Name);
            Assert.Equal("1:00", ducks.TimerText.text);
            Assert.NotNull(Object.FindObjectOfType<TutorialDuckPanel>());
            // No duck flies during the first 1.6 s; one appears within the next 2 s.
            Run(1.6f);
            Assert.Empty(Flying);
            RunUntil(() => Flying.Length > 0, 2);

            var duck = Flying[0];
            var config = duck.Config;
            // Gold before the kill; the duck's gold goes into GoldCollected and reaches the
            // balance only at the end.
            var gold = Player.Instance.Gold;
            var weapon = ThrowAt(duck).WeaponData;
            // Time left just after the throw; the kill must add the duck's Time, less up to one
            // second spent while the weapon flies.
            var seconds = ducks.SecondsLeft;
            RunUntil(() => ducks.Score == 1, 1);
            // Unity's destroyed-object equality makes this true only once the killed duck has been
            // destroyed.
            Assert.True(duck == null);
            Assert.Equal("Count: 1", ducks.ScoreText.text);
            Assert.Equal(config.Gold, DucksManager.GoldCollected);
            Assert.Equal(gold, Player.Instance.Gold);
            Assert.InRange(ducks.SecondsLeft - seconds, config.Time - 1, config.Time);
            Assert.Equal(1, PlayerRewardManager.Instance.GetKilledDucksNumber());
            Assert.True(TutorialDuckPanel.IsDuckTutorialShowed);
            Assert.Null(Object.FindObjectOfType<TutorialDuckPanel>());
            // The thrown weapon must come from the weapon list in the ducks config.
            Assert.Contains(weapon, BattleConfiguration.Instance.Ducks.Weapons);
            RunUntil(() => ducks.AimController.AbleToAttack, 1.1f);

            // Setting SecondsLeft just above zero ends the time within a few frames.
            ducks.SecondsLeft = 0.05f;
            RunUntil(() => ducks.EndScreen.gameObject.activeSelf, 0.2f);
            Assert.True(ducks.GamePaused);
            // BuyButton pays 300 gold, unpauses the game, lets the player aim again and sets
            // roughly 30 s.
            Tap("BuyButton");
            Assert.False(ducks.GamePaused);
            Assert.True(ducks.AimController.AbleToAttack);
            Assert.Equal(gold - 300, Player.Instance.Gold);
            Assert.InRange(ducks.SecondsLeft, 29, 30);

            // The second timeout must lead to the end game screen within 2 s, as a win.
            ducks.SecondsLeft = 0.05f;
            RunUntil(() => Menu<EndGameScreen>.Instance != null, 2);
            Assert.True(BattleConfiguration.Instance.PlayerWon);
            // Pay is GoldPerDuck for the single duck plus the duck's collected gold: GoldPerDuck
            // 10 and Gold 5 would show +15 Gold.
            var pay = GameManager.Instance.Config.GameSettings.GoldPerDuck + config.Gold;
            Assert.Equal($"+{pay} Gold", Menu<EndGameScreen>.Instance.EndText.text);
            RunUntil(() => Menu<EndGameScreen>.Instance.SkipButton.activeSelf, 4);
            Tap("SkipButton");
            // Only Skip credits the pay, so the balance is the start minus 300 plus pay.
            Assert.Equal(gold - 300 + pay, Player.Instance.Gold);
            Assert.Empty(RoundErrors);
        }

        /// <summary>The drag (pulling back from the screen centre at full power) whose arc from the weapon meets the target before the level.</summary>
        static Vector2 AimAt(Character thrower, GameObject target)
        {
            // The arc starts at the thrower's weapon origin.
            var from = (Vector2)thrower.SpineController.WeaponOrigin.position;
            // << binds tighter than |, so the mask holds both the Level and Default layers.
            int mask = 1 << LayerMask.NameToLayer("Level") | 1 << LayerMask.NameToLayer("Default");
            // Tries launch angles from 5 up to 85 degrees in half-degree steps.
            for (float angle = 5; angle < 85; angle += 0.5f)
            {
                var dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
                // Samples each arc every 0.01 s up to 5 s as from + dir·20·t + ½·g·t², a launch
                // speed of 20, and tests a circle of radius 0.2 at each point.
                for (float t = 0.05f; t < 5; t += 0.01f)
                {
                    var hit = Physics2D.OverlapCircle(from + dir * 20 * t + 0.5f * Physics2D.gravity * t * t, 0.2f, mask);
                    // No collider at this point, so the arc is followed further.
                    if (hit == null) continue;
                    // A hit on a child of the target gives the drag end, pulled back 480 pixels
                    // opposite dir; at 45 degrees that is about (960 − 339, 540 − 339) = (621,
                    // 201).
                    if (hit.transform.parent == target.transform) return new Vector2(960, 540) - dir * 480;
                    // Something other than the target blocks this arc, so the next angle is tried.
                    break;
                }
            }
            throw new InvalidOperationException("no arc meets " + target.name);
        }

        [Fact]
        public void BoxesShowTheBoxesThenAThrowExplodesOneAndControlComesBack()
        {
            // Only the tutorial flag is set, and the boxes mode is reached through Play and then
            // Boxes.
            Boot(12, () => CustomPlayerPrefs.SetBool("TutorialStarted", true));
            _logStart = Log.Count;
            Tap("PlayButton");
            Run(0.5f);
            Tap("BoxesButton");
            BoxesManager boxes = null;
            RunUntil(() => (boxes = Object.FindObjectOfType<BoxesManager>()) != null && boxes.Player != null, 1);
            Assert.Equal(BattleTypeEnum.Boxes, BattleConfiguration.Instance.BattleType);
            // The boxes sit at the second player position, and the camera first targets them.
            Assert.Equal(boxes.Level.PlayersPositions[1], boxes.BoxesObject.transform.position);
            Assert.Same(boxes.BoxesObject.transform, boxes.CamControl.TargetTransform);
            // After 1.7 s the camera is within half a unit of the boxes, and once aiming is
            // allowed it targets the player.
            Run(1.7f);
            Assert.InRange(boxes.CamControl.transform.position.x, boxes.BoxesObject.transform.position.x - 0.5f, boxes.BoxesObject.transform.position.x + 0.5f);
            RunUntil(() => boxes.AimController.AbleToAttack, 0.2f);
            Assert.Same(boxes.Player, boxes.CamControl.TargetCharacter);

            // The boxes object has three children.
            var count = boxes.BoxesObject.transform.childCount;
            Assert.Equal(3, count);
            // The throw aimed by AimAt makes the camera follow the projectile.
            Input.FeedDrag(new Vector2(960, 540), AimAt(boxes.Player, boxes.BoxesObject));
            RunUntil(() => boxes.CamControl.State == CameraController.CameraState.TargetProjectile, 1);
            // A box child disappears within 5 s, logged as an exploded Box.
            RunUntil(() => boxes.BoxesObject.transform.childCount < count, 5);
            Assert.Contains(Log.Skip(_logStart), l => l.StartsWith("Explodable: Box"));
            // After the explosion, aiming and the camera return to the player.
            RunUntil(() => boxes.AimController.AbleToAttack, 5);
            Assert.Same(boxes.Player, boxes.CamControl.TargetCharacter);

            // Back returns to the MainMenu scene within a second.
            Tap("BackButton");
            RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu", 1);
            Assert.Empty(RoundErrors);
        }

        [Fact]
        public void LeavingTheRoundGoesBackToTheMenuWithoutTheEndScreen()
        {
            PlayDucksFromMenu();
            Run(2);
            // Exit marks the game as left, and the menu comes back with no end game screen even
            // after a further 0.5 s.
            Tap("ExitButton");
            Assert.True(BattleConfiguration.Instance.GameLeft);
            RunUntil(() => Menu<MainMenuScreen>.Instance != null, 2);
            Run(0.5f);
            Assert.Null(Menu<EndGameScreen>.Instance);
            Assert.Empty(RoundErrors);
        }

        [Theory]
        [InlineData("DucksScene", BattleTypeEnum.Ducks, "ducks_field")]
        [InlineData("BoxesScene", BattleTypeEnum.Boxes, "graveyard")]
        public void AModeSceneBuiltWithoutAMenuPlaysTheDebugConfiguration(string scene, BattleTypeEnum type, string level)
        {
            // With no menu before it, the scene plays the given type and level with z_punk as
            // PlayerA, named Player A, and aiming is allowed after 2 s.
            StartScene(scene);
            Run(2);
            var conf = BattleConfiguration.Instance;
            // The three values are compared as one tuple, so a failure shows all of them.
            Assert.Equal((type, level, "z_punk"), (conf.BattleType, conf.Level.Name, conf.PlayerA.Name));
            Assert.True(Object.FindObjectOfType<AimController>().AbleToAttack);
            Assert.Equal("Player A", Object.FindObjectOfType<Character>().name);
            Assert.Empty(RoundErrors);
        }

        [Fact]
        public void ASecondRoundSkipsTheTutorialAndAnOfferLeftUnansweredEndsIt()
        {
            // The before action marks the duck tutorial as shown before loading, so the panel
            // never appears.
            StartScene("DucksScene", () => TutorialDuckPanel.IsDuckTutorialShowed = true);
            Assert.Null(Object.FindObjectOfType<TutorialDuckPanel>());
            var ducks = Ducks;
            // After the timeout the offer screen shows, but the game has not ended yet.
            ducks.SecondsLeft = 0.05f;
            RunUntil(() => ducks.EndScreen.gameObject.activeSelf, 0.2f);
            Assert.False(BattleConfiguration.Instance.GameEnded);
            // Left unanswered for SecondChanceTimeout plus 0.1 s, the round ends as a win and the
            // offer is hidden.
            RunUntil(() => BattleConfiguration.Instance.GameEnded, GameManager.Instance.Config.GameSettings.SecondChanceTimeout + 0.1f);
            Assert.True(BattleConfiguration.Instance.PlayerWon);
            Assert.False(ducks.EndScreen.gameObject.activeSelf);
        }

        [Fact]
        public void AWaveEndsAfterMaxPrefabsAndAnEmptySkyThenTheNextFliesFaster()
        {
            StartScene("DucksScene");
            var ducks = Ducks;
            var config = BattleConfiguration.Instance.Ducks;
            // Capping MaxPrefabs at 2 makes the wave stop spawning after two ducks.
            config.MaxPrefabs = 2;
            RunUntil(() => ducks.EnemiesSpawned == 2, 5);
            // Both ducks are still flying after the longest loop delay.
            Assert.False(ducks.SpawnEnabled);
            Run(config.LoopEnemiesDelay.y + 0.1f);
            Assert.Equal(2, Flying.Length);
            // Moving them to x = 30 takes them out of view, which clears them with no score.
            foreach (var duck in Flying) duck.transform.position = new Vector3(30, 5);
            RunUntil(() => ducks.EnemiesVisible == 0, 0.1f);
            Assert.Empty(Flying);
            Assert.Equal(0, ducks.Score);
            // The wave number stays 1 until LoopPauseTime has passed, then becomes 2 within 0.2 s.
            Run(config.LoopPauseTime - 0.1f);
            Assert.Equal(1, ducks.WaveNumber);
            RunUntil(() => ducks.WaveNumber == 2, 0.2f);
            // The new speed is StartSpeed + SpeedIncrease, such as 1 + 0.1 = 1.1, compared to 4
            // decimals.
            Assert.Equal(config.StartSpeed + config.SpeedIncrease, ducks.SpeedMultiplier, 4);
            Assert.True(ducks.SpawnEnabled);
        }

        [Fact]
        public void DucksComeByWeightWithBonusesFromTheFourthSpawnAndFlyAcrossLinearOrAlongASine()
        {
            StartScene("DucksScene");
            var ducks = Ducks;
            var config = BattleConfiguration.Instance.Ducks;
            // Enemy 0 gets weight 0 so it never appears, and 100 bonuses are allowed.
            config.Enemies[0].Probability = 0;
            ducks.BonusesLeft = 100;
            var spawned = new List<DuckEnemy>();
            // Fifty direct spawns, each adding exactly one DuckEnemy, found as the difference
            // between the flying sets before and after.
            for (int i = 0; i < 50; i++)
            {
                var before = Flying;
                ducks.SpawnEnemy();
                spawned.Add(Flying.Except(before).Single());
            }
            // The first three spawns must be enemy 1, so no bonus comes before the fourth.
            Assert.All(spawned.Take(3), d => Assert.Same(config.Enemies[1], d.Config));
            Assert.DoesNotContain(spawned, d => d.Config == config.Enemies[0]);
            Assert.Contains(spawned, d => config.Bonuses.Contains(d.Config));
            // Spawn distance is half the screen width (aspect × orthographicSize) plus 2; at
            // aspect 16/9 and size 5 that is about 10.89.
            var edge = Camera.main.aspect * Camera.main.orthographicSize + 2;
            // Each duck starts on the side opposite its Direction: with Direction 1 it starts at
            // −10.89.
            Assert.All(spawned, d => Assert.Equal(-d.Direction * edge, d.transform.position.x, 3));

            Run(0.1f);
            // Positions are taken after 0.1 s of flight and compared with those 0.3 s later.
            var linear = spawned.First(d => d.MovementType == DuckMovement.Linear);
            var sine = spawned.First(d => d.MovementType == DuckMovement.Sine);
            var (x, y) = (linear.transform.position.x, linear.transform.position.y);
            Run(0.3f);
            // A linear duck moves along its Direction by more than 0.3 × Speed.x and keeps its
            // height, which lies within SpawnHeight.
            Assert.True((linear.transform.position.x - x) * linear.Direction > 0.3f * linear.Config.Speed.x);
            Assert.Equal(y, linear.transform.position.y);
            Assert.InRange(y, linear.Config.SpawnHeight.x, linear.Config.SpawnHeight.y);
            var p = sine.transform.position;
            // Subtracting SineScale·sin(x·SineFrequency) from a sine duck's height gives its base
            // line, which must lie within SpawnHeight.
            Assert.InRange(p.y - sine.SineScale * Mathf.Sin(p.x * sine.SineFrequency), sine.Config.SpawnHeight.x, sine.Config.SpawnHeight.y);
        }

        [Fact]
        public void TheEndAnalyticsGiveTheShareOfThrowsThatHit()
        {
            StartScene("BoxesScene");
            var conf = BattleConfiguration.Instance;
            // One hit and three misses make 4 shots and an accuracy of 1/4 = 0.25.
            conf.Hits = 1;
            conf.Misses = 3;
            conf.SendGameEndAnalytics();
            conf.SendGameExitAnalytics();
            // Both the end and the exit analytics must log that line, two lines in all.
            Assert.Equal(2, Log.Count(l => l.Contains("number of shots: 4, accuracy: 0.25")));
        }
    }
}
