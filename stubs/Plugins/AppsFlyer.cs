// Stand-in for the AppsFlyer SDK: calls are logged; with no attribution service every install is organic.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) => Debug.Log("AppsFlyer setAppsFlyerKey");
    public static void setAppID(string appId) => Debug.Log("AppsFlyer setAppID " + appId);
    public static void init(string key, string callbackObject)
    {
        Debug.Log("AppsFlyer init (callbacks: " + callbackObject + ")");
        AppsFlyerTrackerCallbacks.ConversionData = "{\"af_status\":\"Organic\",\"af_message\":\"organic install\",\"is_first_launch\":\"true\"}";
    }
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) =>
        Debug.Log($"AppsFlyer trackRichEvent {eventName} {Amplitude.Format(eventValues)}");
}

/// <summary>The object that receives AppsFlyer's callbacks; ConversionData is the raw JSON of the install's conversion data.</summary>
public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
    public static string ConversionData;
}
