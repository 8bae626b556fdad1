/*
 * Runs the settings screen: sound, music, blood and notification toggles, a bug report mail, an
 * external page link, purchase restore, and a hidden input sequence that loads the debug menu
 * scene. Each toggle writes its setting and redraws its label from a localized format with On or
 * Off. Restore and language events are subscribed in OnEnable and removed in OnDisable, so
 * handlers run only while the screen is active and are never added twice. Show hides the gold
 * container and no-ads banner, and back restores them.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using EasyMobile;

public class SettingsScreen : SimpleMenu<SettingsScreen> 
{
    public string FacebookURL = "https://www.facebook.com/ExampleStudioPage/";

    /// <summary>
    /// The sequence CodeInput must receive to open the debug menu.
    /// </summary>
    public string Code = "RRLRLLL";
    
    public Text SoundText;
    private string _soundFormatOriginal;
    private string _soundFormat;

    public Text MusicText;
    private string _musicFormatOriginal;
    private string _musicFormat;

    public Text BloodText;
    private string _bloodFormatOriginal;
    private string _bloodFormat;

    public Text NotificationsText;
    private string _notificationsFormatOriginal;
    private string _notificationsFormat;

    public Button RestorePurchasesButton;

    private string _code = "";

    protected GameObject CurrentCharacter;

    public static new void Show()
    {
        GameAdManager.UnmuteGame();
        SettingsScreen.Open();
        Singleton<GameManager>.Instance.ToggleGoldContainer(false);
        Singleton<GameManager>.Instance.ToggleNoAdsBanner(false);
    }

    private void OnEnable()
    {
        // Needs an object named CurrentCharacter with a showcase component; its random interaction
        // stays paused until OnDisable.
        CurrentCharacter = GameObject.Find("CurrentCharacter");
        CurrentCharacter.GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = true;
        InAppPurchasing.RestoreCompleted += RestoreCompletedHandler;
        InAppPurchasing.RestoreFailed += RestoreFailedHandler;
        LanguageSettings.OnLanguageUpdated += CheckAll;

        RestorePurchasesButton.gameObject.SetActive(false);

        // The label texts at enable time become the format templates that CheckAll localizes and
        // fills with On or Off.
        _soundFormatOriginal = SoundText.text;
        _musicFormatOriginal = MusicText.text;
        _bloodFormatOriginal = BloodText.text;
        _notificationsFormatOriginal = NotificationsText.text;

        CheckAll();
    }
    
    /// <summary>
    /// Keeps only the last inputs, as many as Code has characters: with a seven-character code, an
    /// eighth input drops the oldest, so a match still happens after stray presses. A match flags
    /// the debug menu as open and loads its scene.
    /// </summary>
    public void CodeInput(string c)
    {
        _code += c;

        if (_code.Length > Code.Length)
        {
            _code = _code.Substring(1);
        }

        if (_code == Code)
        {
            Singleton<GameManager>.Instance.IsOpenedDebugMenu = true;
            SceneManager.LoadScene("DebugMenu");
        }
    }

    private void OnDisable()
    {
        if (CurrentCharacter != null)
        {
            CurrentCharacter.GetComponent<CurrentCharacterShowcase>().DisableRandomInteraction = false;
        }

        InAppPurchasing.RestoreCompleted -= RestoreCompletedHandler;
        InAppPurchasing.RestoreFailed -= RestoreFailedHandler;
        LanguageSettings.OnLanguageUpdated -= CheckAll;
    }
    
    private void CheckAll()
    {
        CheckNotifications();
        CheckMusicAndSound();
        CheckBlood();
    }

    private void CheckMusicAndSound()
    {
        _soundFormat = _soundFormatOriginal.Localized();
        _musicFormat = _musicFormatOriginal.Localized();

        MusicText.text = string.Format(_musicFormat,
                                        (Singleton<GameManager>.Instance.MusicEnabled) ? "On".Localized() : "Off".Localized());

        SoundText.text = string.Format(_soundFormat,
                                        (Singleton<GameManager>.Instance.SoundEnabled) ? "On".Localized() : "Off".Localized());
    }

    private void CheckBlood()
    {
        _bloodFormat = _bloodFormatOriginal.Localized();

        // Blood and notifications count as on when no value has been stored.
        bool bloodEnabled = CustomPlayerPrefs.GetBool("BloodEnabled", true);

        BloodText.text = string.Format(_bloodFormat, bloodEnabled ? "On".Localized() : "Off".Localized());
    }

    private void CheckNotifications()
    {
        _notificationsFormat = _notificationsFormatOriginal.Localized();

        bool notificationsEnabled = CustomPlayerPrefs.GetBool("show_notifications", true);

        NotificationsText.text = string.Format(_notificationsFormat, notificationsEnabled ? "On".Localized() : "Off".Localized());
    }
    
    /// <summary>
    /// Shows the gold container and no-ads banner that Show hid, then lets the base close the
    /// screen.
    /// </summary>
    public override void OnBackPressed()
    {
        Singleton<GameManager>.Instance.ToggleGoldContainer(true);
        Singleton<GameManager>.Instance.ToggleNoAdsBanner(true);

        base.OnBackPressed();
    }

    /// <summary>
    /// Each audio toggle flips its flag, reapplies the mixer and redraws both audio labels.
    /// </summary>
    public void ToggleSound()
    {
        Singleton<GameManager>.Instance.SoundEnabled = !Singleton<GameManager>.Instance.SoundEnabled;
        Singleton<GameManager>.Instance.UpdateAudioMixer();

        CheckMusicAndSound();
    }

    public void ToggleMusic()
    {
        Singleton<GameManager>.Instance.MusicEnabled = !Singleton<GameManager>.Instance.MusicEnabled;
        Singleton<GameManager>.Instance.UpdateAudioMixer();

        CheckMusicAndSound();
    }

    public void ToggleBlood()
    {
        bool bloodEnabled = CustomPlayerPrefs.GetBool("BloodEnabled", true);

        CustomPlayerPrefs.SetBool("BloodEnabled", !bloodEnabled, true);

        CheckBlood();
    }

    public void ToggleNotifications()
    {
        // Turning on stores whatever LocalNotification.EnableNotifications returns, so a refused
        // request leaves the setting off; turning off just stores false.
        bool notificationsEnabled = CustomPlayerPrefs.GetBool("show_notifications", true);

        if (!notificationsEnabled)
        {
            notificationsEnabled = LocalNotification.EnableNotifications();
        }
        else
        {
            notificationsEnabled = false;
        }

        CustomPlayerPrefs.SetBool("show_notifications", notificationsEnabled, true);

        CheckNotifications();
    }

    public void SendBugReport()
    {
        string recipient = Singleton<GameManager>.Instance.Config.GameSettings.BugReportEmail;
        // EscapeURL turns spaces into plus signs, which are then changed to %20 for the mailto
        // subject, so "Bug report" becomes "Bug%20report".
        string subject = WWW.EscapeURL(Singleton<GameManager>.Instance.Config.GameSettings.BugReportSubject).Replace("+", "%20");

        Application.OpenURL("mailto:" + recipient + "?subject=" + subject);
    }

    public void GoFacebook()
    {
        Application.OpenURL(FacebookURL);
    }

    public void OpenAllCharacters()
    {
    }

    /// <summary>
    /// Shows a progress message, then waits for RestoreCompleted or RestoreFailed, and either one
    /// closes it.
    /// </summary>
    public void RestorePurchases()
    {
        Singleton<GameManager>.Instance.ShowMessage("Purchase Restore".Localized(), "Restoring Purchases".Localized(), false);
        
        InAppPurchasing.RestorePurchases();
    }

    /// <summary>
    /// On success, closes the progress message, shows the result, and reapplies purchase state on
    /// every character, every deal, the player and statistics.
    /// </summary>
    private void RestoreCompletedHandler()
    {
        Singleton<GameManager>.Instance.CloseMessages();

        Singleton<GameManager>.Instance.ShowMessage("Purchase Restore".Localized(), "Purchases restored".Localized(), true);

        foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            character.Restore();
        }

        foreach (Deal deal in Singleton<GameManager>.Instance.Config.Shop.Deals)
        {
            deal.Restore();
        }

        Singleton<Player>.Instance.Restore();
        Singleton<StatisticsManager>.Instance.Restore();

        Debug.Log("All purchases have been restored successfully.".Localized());
    }

    private void RestoreFailedHandler()
    {
        Singleton<GameManager>.Instance.CloseMessages();

        Singleton<GameManager>.Instance.ShowMessage("Purchase Restore".Localized(), "Purchases has not been restored".Localized(), true);

        Debug.Log("The purchase restoration has failed".Localized());
    }
}
