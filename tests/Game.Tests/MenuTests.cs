/*
 * Exercises the main menu and its helpers after a boot past the tutorial. It covers mode buttons
 * that unlock by win count, the VIP override, the gold label, the animated gold counter, message
 * popups, the settings screen with sound, language and the hidden debug code, and the
 * SoundManager's audio sources. Saved state is written before the program starts, through Boot's
 * callback.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Sets matches, wins and the already-shown win count to the same value, so the menu starts
        /// with no pending unlock animation to play.
        /// </summary>
        void BootWithWins(int wins) => Boot(12, () =>
        {
            CustomPlayerPrefs.SetBool("TutorialStarted", true);
            StatisticsManager.Instance.MatchesCount = StatisticsManager.Instance.WinsCount = StatisticsManager.Instance.OldWinsCount = wins;
        });

        [Fact]
        public void ModeButtonsUnlockByWinsAndOpenTheirScreens()
        {
            // Two wins is one short of OpenDucksWins (3), so the battle won below is the one that
            // unlocks the button.
            BootWithWins(2);
            var settings = GameManager.Instance.Config.GameSettings;
            Assert.Equal(3, settings.OpenDucksWins);
            GameManager.Instance.StartGame();
            Run(4);
            BattleManager.Instance.EndGame(true);
            Run(6);
            Tap("EndGameScreen.Skip");
            Run(1);
            // After 1 s the button is still locked while the unlock plays. It only becomes
            // interactable after a further 0.6 s.
            Assert.False(Find("BirdsButton").GetComponent<Button>().interactable);
            Run(0.6f);
            Assert.Equal("Birds", TextOf("BirdsButton/Label"));
            Assert.True(Find("BirdsButton").GetComponent<Button>().interactable);
            // The shown count catches up to the real wins (2 + 1 = 3), and the tournament label
            // uses the same number against its own threshold.
            Assert.Equal(3, StatisticsManager.Instance.OldWinsCount);
            Assert.Equal($"3/{settings.OpenTournamentWins} Wins", TextOf("TournamentButton/Label"));
            Assert.False(Find("TournamentButton").GetComponent<Button>().interactable);
            Tap("TournamentLocked");
            Assert.NotNull(Object.FindObjectOfType<SubscriptionPopup>());

            Run(1.1f);   // the locked button's click ends
            Tap("BirdsButton");
            Assert.Contains(settings.ClickSound, SoundManager.Instance.GetComponent<AudioSource>().OneShots);
            // The button labelled Birds selects the Ducks battle type.
            Assert.Equal(BattleTypeEnum.Ducks, GameManager.Instance.SelectedGameType);
            Assert.True(StatisticsManager.Instance.IsDucksButtonPressed);
        }

        [Fact]
        public void AVipPlayerHasEveryModeOpen()
        {
            Boot(12, () =>
            {
                CustomPlayerPrefs.SetBool("TutorialStarted", true);
                StatisticsManager.Instance.IsForceDiamondMembershipSubscribed = true;
            });
            Assert.True(Find("MultiplayerButton").GetComponent<Button>().interactable);
            Assert.Equal("Online PVP", TextOf("MultiplayerButton/Label"));
        }

        [Fact]
        public void GoldLabelFollowsTheGoldAndBackQuits()
        {
            BootToMenu();
            Player.Instance.AddGold(250, false);
            Assert.Equal(Player.Instance.Gold.ToString(), TextOf("GoldLabel"));
            Tap("MainMenuScreen.OnBackPressed");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void GoldCounterCountsToItsTargetAndStops()
        {
            // Only 1 s of boot is needed, because the counter is a fresh object added to the scene
            // and not part of the menu.
            BootToMenu(1);
            var counter = new GameObject("Counter").AddComponent<GoldCounter>();
            counter.GoldText = counter.gameObject.AddComponent<Text>();
            counter.GoldSpeedChange = 3;
            counter.GoldNumber = 10; Run(1);
            Assert.Equal(10, counter.ShowedGoldNumber);
            // Lowering the target also reaches it within 1 s, so the counter runs both up and
            // down.
            counter.GoldNumber = 4; Run(1);
            Assert.Equal(4, counter.ShowedGoldNumber);
        }

        [Fact]
        public void MessagesShowCloseAndCallBack()
        {
            BootToMenu();
            // Stays null until the callback runs, so the assertion below also proves the callback
            // was called, and with false, when the close button is pressed.
            bool? closed = null;
            GameManager.Instance.ShowMessage("Title", "Text", true, force => closed = force);
            var popup = Object.FindObjectOfType<MessagePopup>();
            Assert.Equal("Text", popup.Message.text);
            popup.CloseButton.Press();
            Run(0.1f);
            Assert.False(closed);
            // Compares with == and not Assert.Null, because a destroyed Unity object still has a
            // live reference but compares equal to null through Unity's overloaded operator.
            Assert.True(popup == null);

            GameManager.Instance.ShowMessage("Wait", "Please wait", false);
            // A message opened with false hides its close button, so only CloseMessages can
            // dismiss it.
            Assert.False(Object.FindObjectOfType<MessagePopup>().CloseButton.gameObject.activeSelf);
            GameManager.Instance.CloseMessages();
            Run(0.1f);
            Assert.Null(Object.FindObjectOfType<MessagePopup>());
            Assert.Null(GameManager.Instance.ShowPopup("NoSuchPopup"));
        }

        [Fact]
        public void SettingsToggleSoundSwitchLanguageAndReturn()
        {
            BootToMenu();
            Tap("SettingsButton");
            Run(0.1f);
            // Passes whether GoldContainer is missing or inactive, because GameObject.Find returns
            // null for inactive objects.
            Assert.False(Find("PersistentScreen/GoldContainer")?.activeInHierarchy ?? false);
            Assert.Equal("Sound: On", TextOf("SoundText"));

            Tap("SoundButton");
            Assert.Equal("Sound: Off", TextOf("SoundText"));
            Assert.False(CustomPlayerPrefs.GetBool("SoundEnabled", true));
            // Switching sound off both saves SoundEnabled as false and moves the mixer to the Only
            // Music snapshot.
            Assert.Equal("Only Music", GameManager.Instance.Config.GameSettings.AudioMixer.currentSnapshot.name);

            Tap("NextLanguage");
            Assert.Equal("ru", PlayerPrefs.GetString("Language"));
            Assert.Equal("Звук: Выкл", TextOf("SoundText"));

            Tap("BackButton");
            Run(0.1f);
            Assert.True(Find("GoldContainer").activeInHierarchy);
            Assert.NotNull(Menu<MainMenuScreen>.Instance);
        }

        [Fact]
        public void TheSettingsCodeOpensTheDebugMenu()
        {
            BootToMenu();
            Tap("SettingsButton");
            // Enters the settings code as seven taps: R, R, L, R, L, L, L, where R is CodeRight
            // and L is CodeLeft.
            foreach (var c in "RRLRLLL") Tap(c == 'R' ? "CodeRight" : "CodeLeft");
            Run(0.1f);
            Assert.True(GameManager.Instance.IsOpenedDebugMenu);
            Assert.Equal("DebugMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SoundEffectsPlayOnTheirSources()
        {
            BootToMenu();
            var sources = SoundManager.Instance.GetComponents<AudioSource>();
            SoundManager.Instance.PlayEffect("Click");
            // One-shot effects such as Click play on the first source. The Lost effect sets the
            // clip of the second source, which StopLoopedSound then stops.
            Assert.True(sources[0].isPlaying);
            SoundManager.Instance.PlayEffect(SoundManager.Effects.Lost);
            Assert.Equal(GameManager.Instance.Config.GameSettings.LostSound, sources[1].clip);
            Assert.True(sources[1].isPlaying);
            SoundManager.Instance.StopLoopedSound();
            Assert.False(sources[1].isPlaying);
            SoundManager.Instance.PlayEffect(SoundManager.Effects.UnlockDaily);
            Assert.Equal(GameManager.Instance.Config.GameSettings.UnlockDaily, sources[0].OneShots.Last());
        }
    }
}
