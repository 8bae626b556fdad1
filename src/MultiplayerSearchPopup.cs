using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Online PVP lobby: shows an opponent search for a few seconds, then starts the battle that
/// GameManager.StartGame has set up (the opponent is a bot) and closes.
/// </summary>
public class MultiplayerSearchPopup : MonoBehaviour
{
    public Text StatusText;
    public float SearchTime = 3f;
    public float FoundTime = 1f;
    public float DotsInterval = 0.5f;

    public void ShowPopup()
    {
        gameObject.SetActive(true);
        StartCoroutine(Search());
    }

    IEnumerator Search()
    {
        // "Searching for opponent", then one to three dots, repeating.
        string searching = "Searching for opponent".Localized();
        int dots = 0;
        for (float time = 0; time < SearchTime; time += DotsInterval)
        {
            StatusText.text = searching + new string('.', dots);
            dots = (dots + 1) % 4;
            yield return new WaitForSecondsRealtime(DotsInterval);
        }

        StatusText.text = "Opponent found!".Localized();
        yield return new WaitForSecondsRealtime(FoundTime);

        StartBattle();
    }

    /// <summary>
    /// As GameManager.StartGame does for a plain battle: analytics, the pregame popup, then the
    /// battle scene.
    /// </summary>
    void StartBattle()
    {
        var battleConfiguration = BattleConfiguration.Instance;
        Singleton<AnalyticsManager>.Instance.GameStartEvent(new GameStartEventParams {Character = battleConfiguration.PlayerA.Name, GameType = battleConfiguration.BattleType});
        GameManager.Instance.ShowPopup("PregamePopup");
        SceneManager.LoadSceneAsync(GameManager.Instance.BattleScene);
        ClosePopup();
    }

    public void ClosePopup()
    {
        Destroy(gameObject);
    }
}
