/*
 * Two-choice popup that raises OnExit or OnResume and then destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentNotSavedPopup : MonoBehaviour {
    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked with no subscribers and no
    /// null check.
    /// </summary>
    public event System.Action OnExit = () => { };
    public event System.Action OnResume = () => { };

    public void ExitPressed()
    {
        OnExit();
        ClosePopup();
    }

    public void ResumePressed()
    {
        OnResume();
        ClosePopup();
    }

    public void ClosePopup(bool force = false)
    {
        Destroy(this.gameObject);
    }
}
