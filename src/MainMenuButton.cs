/*
 * Drives one main-menu mode button that unlocks once the player's win count reaches a per-mode
 * threshold from the game config, or at once for Diamond subscribers. SetState loads the
 * threshold, label and was-pressed flag for a mode. OnEnable then compares WinsCount with
 * OldWinsCount to choose between a delayed unlock animation, a delayed win-counter animation, or a
 * plain enabled or locked look applied through SetEnabled. CounterUp copies WinsCount into
 * OldWinsCount so a threshold crossing is animated only once. Press handlers set the selected game
 * type, open the next screen and record that the mode was opened.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using Spine.Unity;

/// <summary>
/// Wrapper on the buttons on main menu screen.
/// </summary>
public class MainMenuButton : MonoBehaviour
{
    public enum MainMenuButtonType
    {
        None,
        Play,
        Birds,
        Multiplayer,
        Tournament
    }

    #region Fields
    /// <summary>
    /// Background sprite used when the button is enabled.
    /// </summary>
    public Sprite ButtonSprite;
    /// <summary>
    /// Background sprite used when the button is disabled.
    /// </summary>
    public Sprite DisabledButtonSprite;
    /// <summary>
    /// Icon shown on the button when it's enabled.
    /// </summary>
    public Sprite IconSprite;
    /// <summary>
    /// Icon shown on the button when it's disabled.
    /// </summary>
    public Sprite DisabledIconSprite;
    /// <summary>
    /// The label that shows the title of the button.
    /// </summary>
    public Text LabelText;
    /// <summary>
    /// If true the button is available only to VIP subscribers.
    /// </summary>
    public bool IsOnlyVIP;
    /// <summary>
    /// A reference to the icon Image component.
    /// </summary>
    public Image Icon;
    /// <summary>
    /// A reference to the lock Image component.
    /// </summary>
    public Image Lock;
    /// <summary>
    /// A reference to the Button component.
    /// </summary>
    public Button Button;

    /// <summary>
    /// Selects which mode's threshold and label SetState loads when this button is refreshed.
    /// </summary>
    public MainMenuButtonType ButtonType;

    public Color TextColor;
    public Color TextOutlineColor;
    public Color DisabledTextColor;
    public Color DisabledTextOutlineColor;

    public GameObject LightBG;
    public GameObject DisabledHintText;


    public Animator PlayAnimator;
    public SkeletonAnimation SkeletonAnimation;

    /// <summary>
    /// Wins required for ButtonType, filled by SetState: -1 for None unless subscribed, and 0 for
    /// Play or for subscribers.
    /// </summary>
    public int NeedWins;
    public string LabelTextString;
    /// <summary>
    /// Whether the mode was already opened once; when false, the unlocked button loops a Click_me
    /// highlight.
    /// </summary>
    public bool IsAreadyPressed;

    public Button DisableButton;
    #endregion

    #region Unity lifecycle
    /// <summary>
    /// Awake this instance (initializing the variables).
    /// </summary>
    private void Awake()
    {
        if (Button == null)
        {
            // Falls back to a Button on the same object when none is assigned.
            Button = GetComponent<Button>();
        }
    }

    private void Start ()
    {
        // Re-runs OnEnable whenever GameManager raises its subscription event, so VIP buttons and
        // thresholds refresh without reopening the menu.
        GameManager.Instance.OnSubscriptionEvent.AddListener(() => OnEnable());
    }
    #endregion
    private void SetState(MainMenuButtonType buttonType)
    {
        // None matches no case, so it keeps NeedWins at -1 and leaves the label and pressed flag
        // from the previous call.
        NeedWins = -1;
        switch (buttonType)
        {
            case MainMenuButtonType.Play:
                NeedWins = 0;
                LabelTextString = "Play".Localized();
                IsAreadyPressed = true;
                break;
            case MainMenuButtonType.Birds:
                NeedWins = GameManager.Instance.Config.GameSettings.OpenDucksWins;
                LabelTextString = "Birds".Localized();
                IsAreadyPressed = StatisticsManager.Instance.IsDucksButtonPressed;
                break;
            case MainMenuButtonType.Tournament:
                NeedWins = GameManager.Instance.Config.GameSettings.OpenTournamentWins;
                LabelTextString = "Tournament".Localized();
                IsAreadyPressed = StatisticsManager.Instance.IsTournamentButtonPressed;
                break;
            case MainMenuButtonType.Multiplayer:
                NeedWins = GameManager.Instance.Config.GameSettings.OpenMultiplayerWins;
                LabelTextString = "Online PVP".Localized();
                IsAreadyPressed = StatisticsManager.Instance.IsMultiplayerButtonPressed;
                break;
        }
        // Subscribers have every threshold dropped to 0, so every non-VIP mode counts as reached.
        if (StatisticsManager.Instance.IsDiamondMembershipSubscribed)
        {
            NeedWins = 0;
        }

    }
    public bool IsUnlockState()
    {
        // Loads each mode's state in turn to see whether the latest wins crossed any mode's
        // threshold. Own state is restored on both exits because SetState overwrites NeedWins,
        // LabelTextString and IsAreadyPressed. For example, with OldWinsCount 4, WinsCount 5 and a
        // Birds threshold of 5, the Birds pass returns true.
        foreach (var buttonType in Enum.GetValues(typeof(MainMenuButtonType)).Cast<MainMenuButtonType>())
        {
            SetState(buttonType);
            if (this.IsChangeWinsCount() && StatisticsManager.Instance.WinsCount >= NeedWins)
            {
                SetState(this.ButtonType);
                return true;
            }
        }
        SetState(this.ButtonType);
        return false;
    }
    private bool IsChangeWinsCount()
    {
        // True only when wins rose since they were last acknowledged and the old count was still
        // below the threshold, so the change may concern this threshold.
        return (StatisticsManager.Instance.OldWinsCount < StatisticsManager.Instance.WinsCount && StatisticsManager.Instance.OldWinsCount < NeedWins);
    }

    private string LocalizedWinsText()
    {
        // {0} is the win count shown and {1} the wins needed.
        return "{0}/{1} Wins".Localized();
    }

    /// <summary>
    /// Enables the button (and does other necessary actions).
    /// </summary>
    private void OnEnable()
    {
        StopAllCoroutines();
        SetState(this.ButtonType);
        if (IsChangeWinsCount())
        {
            // Example: with threshold 5, OldWinsCount 4 and WinsCount 5, Unlock plays after one
            // second. With WinsCount 3 and OldWinsCount 2, the button stays locked and the label
            // starts at 2/5, one below the real count; CounterUp shows 3/5 when called.
            if (StatisticsManager.Instance.WinsCount >= NeedWins && !IsOnlyVIP)
            {
                Invoke("Unlock", 1);
            }
            else
            {
                SetEnabled(false);
                if (IsOnlyVIP)
                {
                    LabelText.text = "Only VIP".Localized();
                }
                else
                {
                    LabelText.text = string.Format(LocalizedWinsText(), StatisticsManager.Instance.WinsCount - 1, NeedWins);
                    {
                        // If this same win unlocked another mode, the counter animation is skipped
                        // and the real count is shown at once.
                        if (!this.IsUnlockState())
                        {
                            Invoke("Counter", 1);
                        }
                        else
                        {
                            LabelText.text = string.Format(LocalizedWinsText(), StatisticsManager.Instance.WinsCount, NeedWins);
                        }
                    }
                }
            }
        }
        else if ((!IsOnlyVIP && StatisticsManager.Instance.WinsCount >= NeedWins) || (IsOnlyVIP && StatisticsManager.Instance.IsDiamondMembershipSubscribed))
        {
            SetEnabled(true);
            if (LabelTextString.Length > 0)
            {
                LabelText.text = LabelTextString;
            }
            if (SkeletonAnimation != null)
            {
                // The Spine skeleton is re-initialized before UnlockEndAnimation sets its idle
                // state.
                SkeletonAnimation.Initialize(false);
                UnlockEndAnimation();
            }
        }
        else
        {
            SetEnabled(false);
            if (IsOnlyVIP)
            {
                LabelText.text = "Only VIP".Localized();
            }
            else
            {
                LabelText.text = string.Format(LocalizedWinsText(), StatisticsManager.Instance.WinsCount, NeedWins);
            }
        }
    }

    [ContextMenu("Play Counter")]
    public void PlayCounter()
    {
        // Editor context-menu helper that writes WinsCount and OldWinsCount to one and two below
        // NeedWins and re-runs OnEnable, forcing the counter branch; it changes the stored
        // statistics.
        SkeletonAnimation.ClearState();
        SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 100;
        SetEnabled(false);
        StatisticsManager.Instance.WinsCount = this.NeedWins - 1;
        StatisticsManager.Instance.OldWinsCount = this.NeedWins - 2;
        OnEnable();
    }

    [ContextMenu("Play Unlock")]
    public void PlayUnlock()
    {
        // Same as PlayCounter, but sets WinsCount to NeedWins and OldWinsCount one below it,
        // forcing the unlock branch.
        SkeletonAnimation.ClearState();
        SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 100;
        SetEnabled(false);
        StatisticsManager.Instance.WinsCount = this.NeedWins;
        StatisticsManager.Instance.OldWinsCount = this.NeedWins - 1;
        OnEnable();
    }

    public void Counter()
    {
        if (PlayAnimator != null)
        {
            PlayAnimator.enabled = true;
            PlayAnimator.SetTrigger("IsCounter");
        }
        if (SkeletonAnimation != null)
        {
            // Plays on track 0 without looping.
            SkeletonAnimation.AnimationState.SetAnimation(0, "Counter_up", false);
        }
        SetEnabled(false);
    }

    public void Unlock()
    {
        if (PlayAnimator != null)
        {
            PlayAnimator.enabled = true;
            PlayAnimator.SetTrigger("IsUnlock");
        }
        if (SkeletonAnimation != null)
        {
            // Raises the skeleton above the menu while the unlock plays; UnlockEndAnimation lowers
            // it again.
            SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 100;
            SkeletonAnimation.AnimationState.SetAnimation(0, "Unlock", false);
        }
    }

    public void UnlockEnd()
    {
        SetEnabled(true);
    }

    public void UnlockEndAnimation()
    {
        // Modes already opened drop the animation and the light background; unopened ones loop
        // Click_me with the light shown.
        if (IsAreadyPressed)
        {
            SkeletonAnimation.ClearState();
            SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 1;
            if (LightBG != null)
            {
                LightBG.SetActive(false);
            }
        }
        else
        {
            SkeletonAnimation.AnimationState.SetAnimation(0, "Click_me", true);
            SkeletonAnimation.gameObject.GetComponent<MeshRenderer>().sortingOrder = 0;
            if (LightBG != null)
            {
                LightBG.SetActive(true);
            }
        }
        // VIP buttons keep whatever label was already set, such as Only VIP.
        if (!IsOnlyVIP)
        {
            this.LabelText.text = LabelTextString;
        }
        if (PlayAnimator != null)
        {
            PlayAnimator.enabled = false;
        }
        SetEnabled(true);
    }

    public void CounterUp()
    {
        // Marking the wins as seen makes IsChangeWinsCount false on later enables, so the counter
        // is not replayed.
        StatisticsManager.Instance.OldWinsCount = StatisticsManager.Instance.WinsCount;
        if (!IsOnlyVIP)
        {
            LabelText.text = string.Format(LocalizedWinsText(), StatisticsManager.Instance.WinsCount, NeedWins);
        }
    }
    /// <summary>
    /// Sets the enabled/disabled state of the button.
    /// </summary>
    /// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
    private void SetEnabled(bool isEnabled)
    {
        if (isEnabled && PlayAnimator != null)
        {
            PlayAnimator.enabled = false;
        }

        Button.interactable = isEnabled;
        if (DisableButton != null)
        {
            // DisableButton is active exactly while the main button is not interactable.
            DisableButton.gameObject.SetActive(!isEnabled);
        }

        Icon.sprite = isEnabled ? IconSprite : DisabledIconSprite;
        LabelText.color = isEnabled ? TextColor : DisabledTextColor;
        // Requires an Outline component on LabelText.
        LabelText.GetComponent<Outline>().effectColor = isEnabled ? TextOutlineColor : DisabledTextOutlineColor;

        Lock.gameObject.SetActive(!isEnabled);
        if (isEnabled)
        {
            Icon.color = Color.white;
            // Enabling restores the mode label only for non-VIP buttons that have a label set; VIP
            // labels are left as they are.
            if (LabelTextString.Length > 0 && !IsOnlyVIP)
            {
                LabelText.text = LabelTextString;
            }
        }
        if (DisabledHintText != null)
        {
            DisabledHintText.SetActive(!isEnabled);
        }
    }

    public void OnPlayPressed()
    {
        GameManager.Instance.SelectedGameType = BattleTypeEnum.Battle;
        CharacterSelectionScreen.Show();
    }

    public void OnBirdsDisabledPressed()
    {
        // Locked presses open the subscription popup, tagged with where it was opened.
        GameManager.Instance.ShowDiamondMembershipSubscriptionPopup("disabled birds button", true);
    }

    public void OnBirdsPressed()
    {
        GameManager.Instance.SelectedGameType = BattleTypeEnum.Ducks;
        CharacterSelectionScreen.Show();
        // Recording the press makes UnlockEndAnimation stop the Click_me highlight the next time
        // it runs.
        StatisticsManager.Instance.IsDucksButtonPressed = true;
    }

    public void OnMultiplayerDisabledPressed()
    {
        GameManager.Instance.ShowDiamondMembershipSubscriptionPopup("disabled online pvp button", true);
    }

    public void OnMultiplayerPressed()
    {
        GameManager.Instance.SelectedGameType = BattleTypeEnum.OnlinePVP;
        CharacterSelectionScreen.Show();
        StatisticsManager.Instance.IsMultiplayerButtonPressed = true;
    }

    public void OnTournamentDisabledPressed()
    {
        GameManager.Instance.ShowDiamondMembershipSubscriptionPopup("disabled tournament button", true);
    }

    public void OnTournamentPressed()
    {
        GameManager.Instance.SelectedGameType = BattleTypeEnum.Tournament;
        TournamentSelectionScreen.Show();
        StatisticsManager.Instance.IsTournamentButtonPressed = true;
    }
}
