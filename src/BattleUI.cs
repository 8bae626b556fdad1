/*
 * Battle HUD that shows both fighters' icons and health bars and forwards end-of-battle and player
 * prompts to child screens. Start caches the BattleManager, and Init then reads both players'
 * settings, stores each bar's full width and shows the pause button outside tutorials. Once Init
 * has run, FixedUpdate rescales both bars to each player's share of max health.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleUI : MonoBehaviour
{

    /// <summary>
    /// Full width of bar A as laid out, captured in Init as the 100% length.
    /// </summary>
    float _playerAWidth;
    public RectTransform PlayerAHealth;
    public Image PlayerAIcon;

    float _playerBWidth;
    public RectTransform PlayerBHealth;
    public Image PlayerBIcon;

    public GameObject PauseButton;

    public BGBlur BGBlur;

    public BattleEndScreen EndScreen;

    public TryFatalityAgainScreen TryFatalityAgainScreen;

    public CurrentPlayerPanel CurrentPlayerPanel;

    public GameObject GameEvents;

    BattleManager _battleManager;

    /// <summary>
    /// Keeps FixedUpdate from resizing bars before Init has stored widths.
    /// </summary>
    bool _inited = false;

    void Start() {
        _battleManager = BattleManager.Instance;
    }

    /// <summary>
    /// Uses _battleManager, which Start assigns, so Init must run after Start.
    /// </summary>
    public void Init () {
        PlayerAIcon.sprite = _battleManager.PlayerA._settings.GameIcon;
        // Without a sprite the icon is hidden instead of drawn empty.
        if(PlayerAIcon.sprite == null) {
            PlayerAIcon.gameObject.SetActive(false);
        }
        _playerAWidth = PlayerAHealth.sizeDelta.x;


        PlayerBIcon.sprite = _battleManager.PlayerB._settings.GameIcon;
        if (PlayerBIcon.sprite == null) {
            PlayerBIcon.gameObject.SetActive(false);
        }
        _playerBWidth = PlayerBHealth.sizeDelta.x;

        if (Singleton<BattleConfiguration>.Instance.IsTutorial) {
            PauseButton.SetActive(false);
        } else {
            PauseButton.SetActive(true);
        }


        // The debug flag hides this HUD and the PersistentScreen object.
        if (CustomPlayerPrefs.GetBool("DEBUG_UI_DISABLED", false)) {
            gameObject.SetActive(false);
            GameObject.Find("PersistentScreen").SetActive(false);
        }

        _inited = true;
    }

    public void ShowTryFatalityAgain() {
        TryFatalityAgainScreen.Show();
    }

    public void ShowSecondChance() {
        EndScreen.ShowSecondChance();
    }

    public void ShowPlayer(string name, float delay = 0, float time_to_show = 1.5f) {
        CurrentPlayerPanel.ShowPlayer(name, delay, time_to_show);
    }

    public void Blur() {
        // Blurring is skipped while the debug flag hides the UI.
        if (CustomPlayerPrefs.GetBool("DEBUG_UI_DISABLED", false)) {
            return;
        }
        BGBlur.Blurred = true;
    }
    void FixedUpdate()
    {
        if (_inited)
        {
            // Width scales linearly with health: a full width of 300 with health 25 of max 100
            // gives 75, and the height is kept.
            PlayerAHealth.sizeDelta = new Vector2(_playerAWidth * _battleManager.PlayerA.Health / _battleManager.PlayerA.MaxHealth,PlayerAHealth.sizeDelta.y);
            PlayerBHealth.sizeDelta = new Vector2(_playerBWidth * _battleManager.PlayerB.Health / _battleManager.PlayerB.MaxHealth, PlayerBHealth.sizeDelta.y);
        }
    }
}
