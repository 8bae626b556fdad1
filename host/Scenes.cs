// The scenes of the game: each builder creates the scene's root objects, as Unity's scene files would.
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public static void Register()
        {
            Engine.SceneBuilders["Preload"] = () => new GameObject("PreloadSplash").AddComponent<PreloadSplash>();
            Engine.SceneBuilders["MainMenu"] = () => Spawn("MainMenu");
            Engine.SceneBuilders["BattleScene"] = () => Spawn("BattleScene");
            Engine.SceneBuilders["DucksScene"] = () => Spawn("DucksScene");
            Engine.SceneBuilders["BoxesScene"] = () => Spawn("BoxesScene");
            Engine.SceneBuilders["DebugMenu"] = () => Spawn("DebugMenu");
            Engine.SceneBuilders["DebugSubscriptionMenu"] = () => Spawn("DebugSubscriptionMenu");
            Engine.SceneBuilders["Test_Collision"] = () => Spawn("Test_Collision");
        }

        /// <summary>Instantiates Assets/Prefabs/Scenes/&lt;name&gt; and makes each of its children a root object of the scene.</summary>
        static void Spawn(string name)
        {
            var scene = Object.Instantiate(Engine.Prefab("Prefabs/Scenes/" + name));
            foreach (Transform root in scene.transform) root.SetParent(null, true);
            Object.DestroyImmediate(scene);
        }
    }
}
