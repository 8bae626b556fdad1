/*
 * Drives the game from boot to the main menu and checks what start-up leaves behind: the applied
 * remote config, the session count, the fallback when the config cannot be read, saved-value
 * defaults, localization and the singleton accessor. Each fact works through the GameTest helpers
 * (Boot, BootToMenu, Run, Tap, Log, Errors). BootWithConfig writes an edited copy of the repo's
 * config document under DataFolder and points the config address at it before booting, so each
 * config fact changes one value and relies on the rest still applying.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Game.Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void BootAppliesTheRemoteConfigOpensTheMenuAndCountsTheSession()
        {
            // The mapping comes before BootToMenu because the assertions that follow read the
            // config that this boot applied.
            MapConfigServer();
            BootToMenu();
            Assert.Contains(">> Characters Updated", Log);
            // Checks the order of the first three characters, not only that they are present.
            Assert.Equal(new[] { "z_rastaman", "z_punk", "z_drunkie" },
                GameManager.Instance.Config.GameSettings.Characters.Take(3).Select(c => c.Name));
            Assert.NotNull(Menu<MainMenuScreen>.Instance);
            Assert.Equal(1, StatisticsManager.Instance.TotalSessionCount);
            Assert.Empty(Errors);

            // Quitting and booting again must raise the count from 1 to 2, so it survives the quit
            // rather than starting over.
            Engine.Quit();
            Boot(2);
            Assert.Equal(2, StatisticsManager.Instance.TotalSessionCount);
        }

        [Fact]
        public void WithoutTheConfigTheMenuOpensThroughTheTimers()
        {
            // Points the config address at a folder that does not exist, so no config can be read
            // during this boot.
            Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://config.example/=file:///nonexistent/");
            BootToMenu(7);
            // The menu is still absent right after boot; it appears two seconds later without the
            // characters-updated line, so something other than the config opened it.
            Assert.Null(Menu<MainMenuScreen>.Instance);
            Run(2);
            Assert.DoesNotContain(">> Characters Updated", Log);
            Assert.NotNull(Menu<MainMenuScreen>.Instance);
        }

        /// <summary>Boots to the menu with the config document edited, and checks that the whole update applied.</summary>
        void BootWithConfig(string from, string to)
        {
            // The document is edited as text, and String.Replace changes every occurrence of from,
            // so callers pass a string specific enough to hit only the intended entry.
            var config = File.ReadAllText(Path.Combine(RepoRoot, "stubs/ConfigServer/config/v2/index.json"));
            // The copy goes under the same config/v2/index.json path inside DataFolder, so the
            // redirected address finds it.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(DataFolder + "/config/v2").FullName, "index.json"), config.Replace(from, to));
            Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://config.example/=file://" + DataFolder + "/");
            BootToMenu();
            Assert.Contains(">> Characters Updated", Log);
        }

        [Fact]
        public void AMissionTypeUnknownToTheAppIsDroppedAndTheRestOfTheConfigApplies()
        {
            // Renames the Bullseye mission type to Jump; BootWithConfig has already asserted that
            // the update applied, so only the Jump mission may be missing from tier 1.
            BootWithConfig("\"Bullseye\"", "\"Jump\"");
            Assert.DoesNotContain(GameManager.Instance.Config.DailyMissionsSettings.Tiers[1].Missions, m => m.TypeString == "Jump");
        }

        [Fact]
        public void SuperGiftsOfOneTypeKeepTheirOwnAmounts()
        {
            // Turns the X2Gold gift with 0 gold into a Gold gift worth 200, giving two Gold gifts;
            // the first two must read 750 and 200, so the second does not take the first one's
            // amount.
            BootWithConfig("\"X2Gold\",\n          \"GoldNumber\": 0", "\"Gold\",\n          \"GoldNumber\": 200");
            Assert.Equal(new[] { 750, 200 }, SuperGiftPopup.GetItems().Take(2).Select(i => ((GoldGiftData)i).GoldNumber));
        }

        [Fact]
        public void SavedValuesHaveDefaultsAndDatesRoundTrip()
        {
            // Values are written between two Resets, so the reads after the second Reset show what
            // was stored.
            Engine.Reset(DataFolder);
            // Missing keys return the default passed in, true here, and 0 for an int when none is
            // passed.
            Assert.True(CustomPlayerPrefs.GetBool("missing", true));
            Assert.Equal(0, CustomPlayerPrefs.GetInt("missing"));
            var when = new DateTime(2026, 12, 14, 10, 30, 15, 123);
            CustomPlayerPrefs.SetDateTime("when", when, true);
            // DateTime.MinValue must come back as itself and not fall back to the DateTime.Now
            // default.
            CustomPlayerPrefs.SetDateTime("never", DateTime.MinValue, true);
            Engine.Reset(DataFolder);
            Assert.Equal(when, CustomPlayerPrefs.GetDateTime("when", DateTime.Now));
            Assert.Equal(DateTime.MinValue, CustomPlayerPrefs.GetDateTime("never", DateTime.Now));
        }

        [Fact]
        public void LocalizedFallsBackToTheKeyAndFollowsTheLanguage()
        {
            BootToMenu(1);
            Assert.Equal("no such key", "no such key".Localized());
            // OnLanguageUpdated is set to an empty action, so each language switch below runs no
            // other handler.
            LanguageSettings.OnLanguageUpdated = () => { };
            LanguageSettings.UpdateLanguage("ru");
            // Under ru the English text must change, and switching back to en restores it, so
            // Localized looks up the current language on every call.
            Assert.NotEqual("Not enough gold!", "Not enough gold!".Localized());
            LanguageSettings.UpdateLanguage("en");
            Assert.Equal("Not enough gold!", "Not enough gold!".Localized());
        }

        [Fact]
        public void SingletonIsCreatedOnFirstReadAndADuplicateGivesWay()
        {
            // Right after Reset no Timer singleton exists; the first read of Instance creates one,
            // and later reads return that same object.
            Engine.Reset(DataFolder);
            Assert.False(Singleton<Timer>.InstanceCreated);
            var timer = Singleton<Timer>.Instance;
            Assert.True(Singleton<Timer>.InstanceCreated);
            Assert.Same(timer, Singleton<Timer>.Instance);
            // A second Timer added by hand does not take over while the first one is alive.
            var copy = new GameObject("copy").AddComponent<Timer>();
            Assert.Same(timer, Singleton<Timer>.Instance);
            // Unity destroys objects at the end of the frame, so a frame has to run before
            // Instance returns the copy.
            UnityEngine.Object.Destroy(timer.gameObject);
            Run(0.1f);
            Assert.Same(copy, Singleton<Timer>.Instance);
        }
    }
}
