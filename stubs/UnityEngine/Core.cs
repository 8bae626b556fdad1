// Stand-in for Time, Debug, Application, Screen, SystemInfo, RemoteSettings and PlayerPrefs (a JSON file in the data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1;
        public static float deltaTime => InFixedStep ? fixedDeltaTime : _delta;
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unlike Unity's, which reads the real clock, this is the sum of the frame steps passed to
        /// Advance, so it does not move between frames.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        static float _delta;
        internal static bool InFixedStep;

        internal static void Reset() { timeScale = 1; _delta = unscaledDeltaTime = time = unscaledTime = 0; frameCount = 0; fixedDeltaTime = 0.02f; }
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            _delta = dt * timeScale; time += _delta;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where log lines go (standard output unless the host or a test sets another writer).</summary>
        public static TextWriter Output = Console.Out;

        static void Write(LogType type, string text)
        {
            string prefix = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Exception => "Exception: ", _ => "" };
            Output.WriteLine((prefix + text).Replace("\r", "").Replace("\n", " | "));
            Output.Flush();
            Application.RaiseLog(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e)
        {
            var frame = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Write(LogType.Exception, $"{e.GetType().Name}: {e.Message} {frame}");
        }
        /// <summary>
        /// Both draw nothing here, whereas Unity shows these lines in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Turkish = 37, Unknown = 43 }

    public static class Application
    {
        /// <summary>
        /// A fixed value here, while Unity reports the build's version; isEditor and systemLanguage
        /// below are fixed too, rather than read from the running platform.
        /// </summary>
        public static string version => "1.0";
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "game-data");
        public static bool isEditor => false;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => Engine.Reachability;
        public static int targetFrameRate { get; set; } = -1;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        /// <summary>
        /// Only logs the URL; Unity opens it in the device's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void Quit() => Engine.Quit();

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            callback?.Invoke("", false, "not supported on this device");
            return false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920x1080 whatever the display, unlike Unity, which reports the current
        /// resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Both are fixed strings, unlike Unity, which reads them from the device.
        /// </summary>
        public static string deviceUniqueIdentifier => "n/a";
        public static string deviceModel => "Headless";
    }

    /// <summary>Remote settings are not reachable here: every call answers the default the code passes.</summary>
    public static class RemoteSettings
    {
        public static string GetString(string key, string defaultValue = "") => defaultValue;
        public static bool GetBool(string key, bool defaultValue = false) => defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => defaultValue;
    }

    /// <summary>Saved in playerprefs.json in Application.persistentDataPath on Save() and on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Load()
        {
            _values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
            foreach (var p in doc.RootElement.EnumerateObject())
            {
                var v = p.Value.GetProperty("v");
                _values[p.Name] = p.Value.GetProperty("t").GetString() switch
                {
                    "int" => v.GetInt32(),
                    "float" => v.GetSingle(),
                    _ => (object)v.GetString()
                };
            }
        }

        public static void Save()
        {
            var data = _values.ToDictionary(kv => kv.Key, kv => new Dictionary<string, object>
            {
                ["t"] = kv.Value is int ? "int" : kv.Value is float ? "float" : "string",
                ["v"] = kv.Value
            });
            File.WriteAllText(FilePath, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>Every saved key and value, sorted by key (the host's `prefs` command).</summary>
        public static IEnumerable<KeyValuePair<string, object>> All() => _values.OrderBy(kv => kv.Key, StringComparer.Ordinal);

        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => _values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => _values[key] = value;
        public static void SetFloat(string key, float value) => _values[key] = value;
        public static void SetString(string key, string value) => _values[key] = value ?? "";
        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteKey(string key) => _values.Remove(key);
    }
}
