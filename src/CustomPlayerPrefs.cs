/*
 * Wraps Unity's PlayerPrefs, adding bool values stored as the ints 1 and 0 and DateTime values
 * stored as invariant-culture tick strings. Every setter writes through to PlayerPrefs and flushes
 * to disk only when saveNow is passed; otherwise the value waits for the next PlayerPrefs.Save.
 * The other getters and setters pass straight through with the same defaults.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// PlayerPrefs with bool and DateTime values. The optional last argument of a setter saves the
/// prefs at once.
/// </summary>
public static class CustomPlayerPrefs
{
    public static bool GetBool(string key, bool defaultValue = false)
    {
        // Any stored nonzero int reads as true. The default is passed down as 1 or 0, so a missing
        // key returns defaultValue unchanged.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value, bool saveNow = false)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        SaveIf(saveNow);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value, bool saveNow = false)
    {
        PlayerPrefs.SetInt(key, value);
        SaveIf(saveNow);
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value, bool saveNow = false)
    {
        PlayerPrefs.SetFloat(key, value);
        SaveIf(saveNow);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value, bool saveNow = false)
    {
        PlayerPrefs.SetString(key, value);
        SaveIf(saveNow);
    }

    /// <summary>
    /// Stored as ticks, so any value, DateTime.MinValue included, reads back exactly.
    /// </summary>
    public static DateTime GetDateTime(string key, DateTime defaultValue)
    {
        long ticks;
        string stored = PlayerPrefs.GetString(key, string.Empty);
        // A missing key reads as the empty string, which fails to parse. That case, non-numeric
        // text, or ticks outside DateTime's range all fall back to defaultValue.
        if (long.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
            && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
        {
            return new DateTime(ticks);
        }
        return defaultValue;
    }

    public static void SetDateTime(string key, DateTime value, bool saveNow = false)
    {
        // Only the ticks are written, so the DateTime's Kind is not kept and the value reads back
        // as Unspecified.
        PlayerPrefs.SetString(key, value.Ticks.ToString(CultureInfo.InvariantCulture));
        SaveIf(saveNow);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    private static void SaveIf(bool saveNow)
    {
        // PlayerPrefs.Save flushes every pending change, not just the key that was set.
        if (saveNow)
        {
            PlayerPrefs.Save();
        }
    }
}
