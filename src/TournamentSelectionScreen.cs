/*
 * Tournament menu. Show opens it and, when a saved tournament exists, loads that tournament and
 * offers to continue it through ContinueTournamentPopup. Each time the screen is enabled, it
 * rebuilds one TournamentButton per configured tournament.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;


public class TournamentSelectionScreen : SimpleMenu<TournamentSelectionScreen>
{
    public GameObject TournamentButtonsContainer;
    public GameObject TournamentButtonPrefab;

    public static void Show()
    {
        Menu<TournamentSelectionScreen>.Open();

        var tournament = GameManager.Instance.Config.GameSettings.GetSavedTournament();
        if (tournament != null)
        {
            tournament.Load();
            var popup = GameManager.Instance.ShowPopup("ContinueTournamentPopup").GetComponent<ContinueTournamentPopup>();
            // CurrentOpponentIndex is zero-based, so the popup shows it plus one as the rank.
            popup.Init(tournament.PlayerCharacter, tournament.CurrentOpponentIndex + 1);
        }
    }

    void OnEnable()
    {
        // Old buttons are destroyed before the rebuild. Destroy is deferred to the end of the
        // frame, so the old and new buttons exist together until then.
        foreach (Transform child in this.TournamentButtonsContainer.transform)
        {
            Destroy(child.gameObject);
        }

        foreach (var config in GameManager.Instance.Config.GameSettings.Tournaments)
        {
            var go = Instantiate(this.TournamentButtonPrefab);
            var buttonComponent = go.GetComponent<TournamentButton>();
            buttonComponent.Init(this, config);
            go.transform.SetParent(this.TournamentButtonsContainer.transform, false);
        }
    }
}
