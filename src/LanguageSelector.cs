/*
 * Cycles through the configured languages with wrap-around, applies the chosen one through
 * LanguageSettings and shows its icon in Icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour {
    public Image Icon;
    /// <summary>
    /// Index into GameLocalizationSettings.Languages, seeded in Start from the current language.
    /// </summary>
    private int _currentLanguageIndex;

    Sprite GetLanguageIcon(string lang)
    {
        return LanguageSettings.GameLocalizationSettings.GetLanguageSprite(lang);
    }

    void Start() {
        _currentLanguageIndex = LanguageSettings.GameLocalizationSettings.GetLanguageIndex(LanguageSettings.CurrentLanguage);
        UpdateUI();
    }

    void UpdateUI()
    {
        Icon.sprite = GetLanguageIcon(LanguageSettings.CurrentLanguage);
    }

    public void NextLanguage() {
        _currentLanguageIndex++;
        // Wraps past the last entry to 0; with 3 languages, index 2 goes to 0.
        if (_currentLanguageIndex > LanguageSettings.GameLocalizationSettings.Languages.Length - 1) {
            _currentLanguageIndex = 0;
        }

        LanguageSettings.UpdateLanguage(LanguageSettings.GameLocalizationSettings.Languages[_currentLanguageIndex].LanguageName);
        // UpdateUI reads LanguageSettings.CurrentLanguage, not the index, to pick the icon.
        UpdateUI();
    }

    public void PrevLanguage() {
        _currentLanguageIndex--;
        if (_currentLanguageIndex < 0) {
            // Wraps below 0 to the last entry, e.g. index 2 for 3 languages.
            _currentLanguageIndex = LanguageSettings.GameLocalizationSettings.Languages.Length - 1;
        }

        LanguageSettings.UpdateLanguage(LanguageSettings.GameLocalizationSettings.Languages[_currentLanguageIndex].LanguageName);
        UpdateUI();
    }
}
