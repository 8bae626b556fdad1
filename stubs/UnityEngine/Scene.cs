// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's registered builders.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene _active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void Reset() { _active = default; sceneLoaded = null; }

        public static Scene GetActiveScene() => _active;

        /// <summary>Loads at the end of the current frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
        /// <summary>
        /// The mode is ignored in this stub, so an Additive load acts as Single. Unity keeps the
        /// open scenes on an additive load.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is dropped here too.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.OnComplete = () => DoLoad(sceneName);
            Engine.PendingOperations.Add(op);
            return op;
        }

        internal static void DoLoad(string name)
        {
            foreach (var go in Engine.RootObjects().Where(g => !g._keep).ToArray()) Engine.DestroyNow(go);
            if (!Engine.SceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            _active = new Scene { name = name };
            Debug.Log($"[scene] {name} loaded");
            Engine.Guard(build);
            var handler = sceneLoaded;
            if (handler != null) Engine.Guard(() => handler(_active, LoadSceneMode.Single));
        }
    }
}
