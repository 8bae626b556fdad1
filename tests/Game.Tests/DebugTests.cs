/*
 * Opens the debug menu scene from the main menu and drives its controls: starting a battle with
 * chosen characters and level, a battle with its UI hidden, the gold and progress buttons, the
 * forced membership, and the ragdoll collision test. OpenDebugMenu boots, taps the debug button
 * and asserts that the DebugMenu scene is active, so every fact starts there with the state the
 * boot left.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class DebugTests : GameTest
    {
        /// <summary>
        /// The 0.1 s run lets the scene switch finish before the active scene is checked.
        /// </summary>
        void OpenDebugMenu()
        {
            BootToMenu();
            Tap("DebugMenuButton");
            Run(0.1f);
            Assert.Equal("DebugMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheDebugMenuStartsABattleWithTheChosenCharacters()
        {
            OpenDebugMenu();
            // Tap with a value picks that option in the dropdown and returns a description of the
            // choice, checked here for the first one.
            Assert.Equal("chose z_punk", Tap("PlayerADropdown", "z_punk"));
            Tap("PlayerBDropdown", "z_viking");
            Tap("LevelDropdown", "city_street");
            Tap("StartGameButton");
            // After one second the battle scene is active, and both battle players carry the
            // settings of the chosen characters.
            Run(1);
            Assert.Equal("BattleScene", SceneManager.GetActiveScene().name);
            Assert.Equal("z_punk", BattleManager.Instance.PlayerA._settings.Name);
            Assert.Equal("z_viking", BattleManager.Instance.PlayerB._settings.Name);
        }

        [Fact]
        public void WithTheBattleUIDisabledTheBattleHidesItAndPlaysOn()
        {
            OpenDebugMenu();
            Tap("UIDisabledToggle");
            Tap("StartGameButton");
            // Waits up to 8 s for the battle to have a current player, because loading and
            // starting take more than one frame.
            Engine.RunUntil(() => BattleManager.Instance?.CurrentPlayer != null, 8);
            var battle = BattleManager.Instance;
            Assert.Same(battle.PlayerA, battle.CurrentPlayer);
            Assert.False(battle.BattleUI.gameObject.activeSelf);
            Assert.Null(Find("PersistentScreen"));
            // Feeds a drag through the host's command handler with its output discarded, from the
            // screen centre 960,540 to 485,469; the throw must pass the turn to PlayerB, so play
            // goes on without the UI.
            Host.Program.Execute(new[] { "drag", "960", "540", "485", "469" }, System.IO.TextWriter.Null);
            Engine.RunUntil(() => battle.CurrentPlayer == battle.PlayerB, 8);
            Assert.Same(battle.PlayerB, battle.CurrentPlayer);
            Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void GoldChangesBothWaysAndClearProgressResetsTheSavedState()
        {
            OpenDebugMenu();
            // Add and remove each move the balance by 1000, starting from the boot balance of
            // 1600.
            Tap("AddGoldButton");
            Assert.Equal(2600, Player.Instance.Gold);
            Tap("RemoveGoldButton");
            Assert.Equal(1600, Player.Instance.Gold);
            // Wins and opened characters are set first so that ClearProgress has something to
            // reset in gold, wins, every Opened flag and the tutorial flag.
            Tap("AddWinButton");
            Tap("OpenAllCharactersButton");
            Tap("ClearProgressButton");
            Assert.Equal(0, Player.Instance.Gold);
            Assert.Equal(0, StatisticsManager.Instance.WinsCount);
            Assert.DoesNotContain(GameManager.Instance.Config.GameSettings.Characters, c => c.Opened);
            Assert.False(StatisticsManager.Instance.TutorialStarted);
        }

        [Fact]
        public void ForcingTheMembershipSubscribes()
        {
            OpenDebugMenu();
            // Both force buttons change IsDiamondMembershipSubscribed at once, with no frame run
            // before the checks.
            Tap("DebugSubscriptionButton");
            Run(0.1f);
            Tap("ForceSubscribeButton");
            Assert.True(StatisticsManager.Instance.IsDiamondMembershipSubscribed);
            Tap("ForceUnsubscribeButton");
            Assert.False(StatisticsManager.Instance.IsDiamondMembershipSubscribed);
        }

        [Fact]
        public void TheCollisionTestKnocksEveryCharacterIntoRagdoll()
        {
            OpenDebugMenu();
            Tap("RagdollDebugButton");
            Run(0.1f);
            // Log position before the reset, so only exceptions raised by the reset and the shot
            // are checked.
            int logged = Log.Count;
            Tap("ResetButton");
            Run(0.2f);
            // Picks the head body as the target and an angle of 90 before firing; there must be
            // one SpineController for each configured character.
            Tap("WeaponDropdown", "RagdollRoot/head");
            Tap("AngleDropdown", "90");
            Tap("FireButton");
            var characters = Object.FindObjectsOfType<SpineController>();
            Assert.Equal(GameManager.Instance.Config.GameSettings.Characters.Count, characters.Length);
            // The impulse lands on the chosen body of each ragdoll: 90 degrees pushes right.
            Assert.All(characters, c => Assert.True(c.InRagdoll && c.transform.Find("RagdollRoot/head").GetComponent<Rigidbody2D>().velocity.x > 0));
            // A further second of running lets the ragdolls fall, and any exception raised during
            // that time fails the test.
            Run(1);
            Assert.DoesNotContain(Log.Skip(logged), l => l.StartsWith("Exception"));
        }

        [Fact]
        public void EveryClickInTheCollisionTestThrowsTheWeaponWithTheFullImpulse()
        {
            OpenDebugMenu();
            Tap("RagdollDebugButton");
            Run(0.1f);
            // The start position is kept so that every click throws from the same place.
            var weapon = Find("TestWeapon").GetComponent<Rigidbody2D>();
            var start = weapon.position;
            // Five frames a click, so the releases fall on every phase of the physics steps.
            for (int click = 0; click < 6; click++)
            {
                // Position, velocity and camera are reset on each click, so the throws differ only
                // in where they fall in the physics steps.
                weapon.position = start;
                weapon.velocity = Vector2.zero;
                Camera.main.transform.position = new Vector3(start.x, start.y, -10);
                // The drag starts and ends at the same screen point.
                Input.FeedDrag(new Vector2(960, 640), new Vector2(960, 640), 0);
                Run(5 / 60f);
                // A vertical speed within 95–100 on every click shows that no release lost part of
                // the impulse.
                Assert.InRange(weapon.velocity.y, 95, 100);
            }
        }
    }
}
