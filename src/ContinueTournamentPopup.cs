/*
 * Offers to resume a saved tournament, showing the player's character and rank. Resuming hands off
 * to GameManager, while closing erases the saved tournament; either choice destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContinueTournamentPopup : MonoBehaviour {
    public Text Rank;
    public Image SelecterCharacter;
    private CharacterData _selectedCharacter;
    private bool _allow_to_close = true;

	public void Init(CharacterData character, int saved_rank)
    {
        SelecterCharacter.sprite = character.OpenedPreviewIcon;
        // TournamentSelectionScreen.Show passes the rank already one-based.
        Rank.text = saved_rank.ToString();
    }

    public void ResumeTournament()
    {
        GameManager.Instance.ResumeTournament();
        Destroy(this.gameObject);
    }

    public void ClosePopup(bool force = false)
    {
        GameManager.Instance.ClearSavedTournament();
        Destroy(this.gameObject);
    }
}
