/*
 * Reports the splash screen to analytics only on a first run, clears FirstRun, and removes the ad
 * banner.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class SplashScreen : SimpleMenu<SplashScreen>
{
    void Start()
    {
        if(Singleton<GameManager>.Instance.FirstRun)
        {
            Singleton<AnalyticsManager>.Instance.ScreenChange("", "splash");

            Singleton<GameManager>.Instance.FirstRun = false;
        }
        
        GameAdManager.RemoveBanner();
    }
}
