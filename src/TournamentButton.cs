/*
 * One entry in the tournament list. Init fills in the title, the reward or lock message and the
 * icons from a TournamentConfiguration. A click stores that configuration for the battle and opens
 * character selection.
 */
using UnityEngine;
using UnityEngine.UI;


public class TournamentButton : MonoBehaviour {
    public Text Title;
    public Text SubText;
    public Button Button;
    public GameObject PlayIcon;
    public GameObject LockIcon;

    private TournamentConfiguration _config;
    private TournamentSelectionScreen _screen;

    public void Init(TournamentSelectionScreen screen, TournamentConfiguration config)
    {
        _screen = screen;
        _config = config;
        // Unlocked when the player's tournament level is at least the configuration's; for
        // example, level 2 unlocks configurations with levels up to 2.
        bool unlocked = StatisticsManager.Instance.TournamentLevel >= _config.TournamentLevel;

        Title.text = _config.Title;
        Button.interactable = unlocked;
        if (unlocked)
        {
            SubText.text = _config.Reward;
            PlayIcon.SetActive(true);
            LockIcon.SetActive(false);
        }
        else
        {
            SubText.text = _config.LockedMessage;
            PlayIcon.SetActive(false);
            LockIcon.SetActive(true);
        }
    }

    public void OnClick()
    {
        // The chosen tournament is stored in the shared BattleConfiguration before character
        // selection opens.
        BattleConfiguration.Instance.Tournament = _config;
        CharacterSelectionScreen.Show();
    }
}
