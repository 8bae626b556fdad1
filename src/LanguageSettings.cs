/*
 * Loads a localization table once, on first use, and answers text lookups by language and code.
 * Init reads the saved or system language and builds one code-to-text table per language from the
 * "strings" sheet. It then overlays texts from the game config and one remote-settings value, so
 * later sources win. GetString runs Init if needed and falls back to a default or the code itself,
 * logging each missing code once. UpdateLanguage switches and persists the language and fires
 * OnLanguageUpdated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LanguageSettings
{
    /// <summary>
    /// Set only at the end of Init, so an Init that throws part way leaves it false and the next
    /// GetString tries again.
    /// </summary>
    private static bool _initialized = false;
    /// <summary>
    /// Outer key is a sheet column other than "lang", inner key is that row's "lang" cell, and the
    /// value is the cell text.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> _strings;

    public static string CurrentLanguage = "en"; // Default language

    public static Action OnLanguageUpdated;

    public static GameLocalizationSettings GameLocalizationSettings;

    /// <summary>
    /// Codes already reported as missing; stays null until Init runs, which DumpUnknownStrings
    /// checks for.
    /// </summary>
    private static List<string> _unknown_strings;
    
    public static void Init()
    {
        if(_initialized)
            return;
        _unknown_strings = new List<string>();
        
        GameLocalizationSettings = Resources.Load<GameLocalizationSettings>("GameLocalization");
        // The "Language" key read here is the same one UpdateLanguage writes.
        CurrentLanguage = PlayerPrefs.GetString("Language", GameLocalizationSettings.GetSystemLanguage()); // Set current language.
        
        // Get strings.
        var rows = CSVReader.Read("strings"); // string - path to csv file in Resources.
        _strings = new Dictionary<string, Dictionary<string, string>>();
        
        // The header row sets the columns. Every column except "lang" is a language and gets its
        // own table. An empty sheet makes rows[0] throw.
        foreach (var key in rows[0].Keys)
        {
            if (key != "lang")
            {
                _strings[key] = new Dictionary<string, string>();
            }
        }
        
        // The loop starts at 0, so the row that supplies the column keys is also read as data;
        // null rows are skipped, and a row without a "lang" cell or a given column is skipped for
        // that column.
        for (var i = 0; i < rows.Count; i++)
        {
            if(rows[i] == null)
                continue;
            foreach (var key in rows[0].Keys)
            {
                if(key == "lang")
                    continue;
                
                if (rows[i].ContainsKey(key) && rows[i].ContainsKey("lang"))
                {
                    _strings[key][rows[i]["lang"].ToString()] = rows[i][key].ToString();
                }
            }
        }

        if (Singleton<GameManager>.Instance.Config!=null
            && Singleton<GameManager>.Instance.Config.I18NSettings != null
            && Singleton<GameManager>.Instance.Config.I18NSettings.Texts.Length > 0)
        {
            // A text in a language the sheet does not have is skipped.
            foreach (var i18NText in Singleton<GameManager>.Instance.Config.I18NSettings.Texts)
            {
                if (_strings.TryGetValue(i18NText.Lan, out var texts)) texts[i18NText.Key] = i18NText.Value;
            }
        }
        
        ApplyUnityRemoteVariables();
        _initialized = true;
    }

    public static void ApplyUnityRemoteVariables()
    {
        if(_strings["en"].ContainsKey("START NOW"))
            _strings["en"]["START NOW"] = RemoteSettings.GetString("Subscription_MainButton_Text", _strings["en"]["START NOW"]);
    }
    
    public static string GetString(string code, string def = "")
    {
        if (!_initialized)
        {
            Init();
        }
        if (code == null)
            return String.Empty;
        // Codes are stored with line breaks as "|", so "Yes\nNo" is looked up as "Yes|No", and the
        // found text has each "|" turned back into a line break.
        code = code.Replace("\n", "|");
        try
        {
            return _strings[CurrentLanguage][code].Replace("|","\n");
        }
        catch
        {

            // A missing language or code lands here; empty codes and repeats are not logged.
            if (!_unknown_strings.Contains(code)  && code.Length> 0)
            {
                _unknown_strings.Add(code);
                Debug.LogFormat("Language string for {0} not found", code);
                
            }
            // With no default the code is returned, already with "|" in place of line breaks.
            return def == string.Empty ? code : def;
        }
    }

    public static void DumpUnknownStrings()
    {
        if(_unknown_strings == null)
            return;
        if (_unknown_strings.Count > 0)
        {
            string unknown_str = string.Empty;
            foreach (var s in _unknown_strings)
            {
                unknown_str += s + "\n";
            }

            Debug.Log("Unknown Strings:\n" + unknown_str);
        }
    }

    public static void UpdateLanguage(string new_language)
    {
        CurrentLanguage = new_language;
        PlayerPrefs.SetString("Language", CurrentLanguage);
        OnLanguageUpdated();
    }
}
