// Stand-in for the Amplitude analytics SDK: every call is logged with one Debug.Log line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Amplitude
{
    static readonly Amplitude _instance = new Amplitude();
    public static Amplitude Instance => _instance;

    public bool logging;

    /// <summary>
    /// Ignores the API key and sends nothing, unlike Amplitude's SDK, which uploads events to
    /// Amplitude under that key.
    /// </summary>
    public void init(string apiKey) => Debug.Log("Amplitude init");
    public void setUserId(string userId) => Debug.Log("Amplitude setUserId " + userId);
    public void setUserProperty(string property, object value) => Debug.Log($"Amplitude setUserProperty {property} = {value}");
    public void setOnceUserProperty(string property, object value) => Debug.Log($"Amplitude setOnceUserProperty {property} = {value}");
    public void logEvent(string eventName) => Debug.Log("Amplitude logEvent " + eventName);
    public void logEvent(string eventName, IDictionary<string, object> eventProperties) =>
        Debug.Log($"Amplitude logEvent {eventName} {Format(eventProperties)}");

    internal static string Format<T>(IDictionary<string, T> values) =>
        values == null ? "{}" : "{" + string.Join(", ", values.Select(kv => $"{kv.Key}: {kv.Value}")) + "}";
}
