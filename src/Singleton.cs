using UnityEngine;

/// <summary>
/// Lazy single instance of a component. The first read of Instance takes the live object of type
/// T, or creates one (a GameObject named after T, kept across scene loads). Subclasses may declare
/// their own Awake, so nothing here relies on it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity null: a destroyed instance reads as null, so a new one is found or made.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();

                if (_instance == null)
                {
                    var singleton = new GameObject(typeof(T).Name);
                    _instance = singleton.AddComponent<T>();
                    DontDestroyOnLoad(singleton);
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// True when a live instance exists; never creates one.
    /// </summary>
    public static bool InstanceCreated
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }

            return _instance != null;
        }
    }
}
