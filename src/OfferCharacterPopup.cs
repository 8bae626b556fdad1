using System;
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;

/// <summary>
/// Offers one locked character for OfferCharacterSettings.Hours in return for a rewarded ad. Shown
/// at most once per session.
/// </summary>
public class OfferCharacterPopup : MonoBehaviour
{
    public Text Title;
    public Image Image;
    public Text TimeText;

    protected CharacterData _character;

    public static OfferCharacterSettigns Settings
    {
        get
        {
            return GameManager.Instance.Config.GameSettings.OfferCharacterSettings;
        }
    }

    /// <summary>
    /// Not yet shown this session, enabled in settings, and a character is there to offer.
    /// </summary>
    public static bool IsActual()
    {
        return !GameManager.Instance.IsShowedCharacterOffer
            && Settings.IsEnabled
            && GameManager.Instance.Config.GameSettings.HasSuggestCharacterForOffer();
    }

    void Start()
    {
        GameManager.Instance.IsShowedCharacterOffer = true;

        // Picked once, so the character shown is the one given.
        _character = GameManager.Instance.Config.GameSettings.SuggestCharacterForOffer();
        if (_character == null)
        {
            ClosePopup();
            return;
        }

        Title.text = _character.Title != string.Empty ? _character.Title.Localized() : _character.Name;
        Image.sprite = _character.Icon;
        // The localized pattern has {0} replaced by the hour count, e.g. "24 h".
        TimeText.text = "{0} h".Localized().Replace("{0}", Settings.Hours.ToString());

        AnalyticsManager.Instance.ShowCharacterOffer(GetAnalyticsEvent());
    }

    private CharacterOfferParams GetAnalyticsEvent()
    {
        return new CharacterOfferParams()
        {
            Character = _character.Name,
            SessionNumber = StatisticsManager.Instance.TotalSessionCount
        };
    }

    public void ClickToOpen()
    {
        // Hides the popup's buttons during the ad; Give turns them back on when nothing is given.
        UI.ToggleUI(gameObject, false);
        if (ApplicationPlatform.IsEditor())
        {
            Give(true);
        }
        else
        {
            GameAdManager.ShowVideoForReward(Give, AdLocation.MainMenu, "character offer");
        }
    }

    /// <summary>
    /// A failed or skipped ad gives nothing and leaves the popup open.
    /// </summary>
    void Give(bool isSuccess)
    {
        if (!isSuccess)
        {
            UI.ToggleUI(gameObject, true);
            return;
        }

        AnalyticsManager.Instance.RewardCharacterOffer(GetAnalyticsEvent());
        _character.OpenByOffer(new TimeSpan(Settings.Hours, 0, 0));
        GameManager.Instance.SetCurrentCharacter(_character);
        ClosePopup();
    }

    public void ClosePopup()
    {
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
}
