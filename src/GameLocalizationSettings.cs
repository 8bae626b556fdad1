/*
 * Maps language names to flag sprites and system languages to game language names. Each lookup
 * scans its array in order and takes the first match. When nothing matches, it falls back to the
 * first entry or to DefaultLanguage.
 */
using System;
using UnityEngine;

[Serializable]
public class LanguageSetting
{
    public string LanguageName;
    public Sprite LanguageImage;
}

[Serializable]
public class LanguageMapping
{
    public SystemLanguage Language;
    public string TargetName;
}

[CreateAssetMenu]
public class GameLocalizationSettings : ScriptableObject
{
    public string DefaultLanguage;

    public LanguageSetting[] Languages;
    public LanguageMapping[] LanguageMapping;

    /// <summary>
    /// Returns 0 both for the first entry and for an unknown name, so a caller cannot tell the two
    /// apart.
    /// </summary>
    public int GetLanguageIndex(string name)
    {
        for (int i = 0; i < Languages.Length; i++)
        {
            if (Languages[i].LanguageName == name) return i;
        }

        return 0;
    }

    public Sprite GetLanguageSprite(string name)
    {
        foreach (LanguageSetting setting in Languages)
        {
            if (name == setting.LanguageName) return setting.LanguageImage;
        }

        // Falls back to the first language's image; an empty Languages array makes this throw
        // IndexOutOfRangeException.
        return Languages[0].LanguageImage;
    }

    public string GetSystemLanguage()
    {
        foreach (LanguageMapping mapping in LanguageMapping)
        {
            // The first mapping whose Language equals the device language wins, so duplicate
            // mappings after it are never reached.
            if (mapping.Language == Application.systemLanguage) return mapping.TargetName;
        }

        return DefaultLanguage;
    }
}
