// Part of the BattleTanks2 stand-in: the lazy, scene-surviving instance its services are reached through.
using UnityEngine;

internal static class KeptInstance
{
    /// <summary>The live T, or a new one on a kept object named after T.</summary>
    public static T Get<T>(ref T instance) where T : MonoBehaviour
    {
        if (instance == null) instance = Object.FindObjectOfType<T>();
        if (instance == null)
        {
            var go = new GameObject(typeof(T).Name);
            Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<T>();
        }
        return instance;
    }
}
