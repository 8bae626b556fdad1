using UnityEngine;

public class ApplicationPlatform
{

    public static bool IsEditor()
    {
#if UNITY_EDITOR
        return true;
#else
        return false;
#endif
    }

    public static bool IsIphoneX()
    {
        return false;
    }

    public static bool IsIpad()
    {
        Debug.Log(Mathf.Round(Camera.main.aspect * 10));

        return SystemInfo.deviceModel.Contains("iPad") ||
            Mathf.Round(Camera.main.aspect * 10) == 13;
    }

    public static string Platform()
    {
#if UNITY_ANDROID
        return "Android";
#elif UNITY_IOS
        return "iOS";
#endif
        return "Android";
    }

    public static bool IsAndroid()
    {
        return Platform() == "Android";
    }

    public static bool IsIOS()
    {
        return Platform() == "iOS";
    }

    public static string Device()
    {
#if UNITY_ANDROID
        return "Android";
#elif UNITY_IOS
        return "iOS";
#else
        return "Android";
#endif
    }

}
