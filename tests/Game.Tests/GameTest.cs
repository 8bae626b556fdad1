using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts the game with its own data folder and collects the log.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        protected readonly List<string> Log = new List<string>();
        protected static readonly string RepoRoot = FindRoot();

        protected GameTest()
        {
            Debug.Output = TextWriter.Null;
            Application.logMessageReceived += OnLog;
            MapConfigServer();
            // The game's static language table lives as long as the process; each test starts the game anew.
            typeof(LanguageSettings).GetField("_initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }

        void OnLog(string text, string stack, LogType type) => Log.Add(type == LogType.Log ? text : type + ": " + text);

        static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>Maps the config server's URL to the config document in stubs/ConfigServer.</summary>
        protected static void MapConfigServer() =>
            Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://config.example/=file://" + Path.Combine(RepoRoot, "stubs", "ConfigServer") + "/");

        /// <summary>
        /// Starts the program as the host does (after `saved` has written the player's saved state) and runs the given
        /// simulated seconds.
        /// </summary>
        protected void Boot(float seconds = 12, Action saved = null)
        {
            if (saved != null)
            {
                Engine.Reset(DataFolder);
                saved();
                PlayerPrefs.Save();
            }
            Host.Program.Start(DataFolder);
            Engine.RunSeconds(seconds);
        }

        /// <summary>Boots into the main menu of a player who has seen the tutorial.</summary>
        protected void BootToMenu(float seconds = 12) => Boot(seconds, () => CustomPlayerPrefs.SetBool("TutorialStarted", true));

        protected static void Run(float seconds) => Engine.RunSeconds(seconds);
        protected static string Tap(string target, string arg = null) => Host.Program.Tap(target, arg);
        protected static GameObject Find(string name) => GameObject.Find(name);
        protected static string TextOf(string name) => Find(name).GetComponent<UnityEngine.UI.Text>().text;
        protected IEnumerable<string> Errors => Log.Where(l => l.StartsWith("Exception") || l.StartsWith("Error"));

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
