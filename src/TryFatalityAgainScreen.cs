/*
 * Offers a rewarded video before the battle ends. A 7-second countdown runs while the screen is
 * shown, and at zero the popup closes and asks BattleManager to check for the end of the game. A
 * successful video, or the editor, starts the fatality animation and closes without that check.
 */
using UnityEngine;
using UnityEngine.UI;

public class TryFatalityAgainScreen : MonoBehaviour
{
    public Text CounterText;
    public BattleManager BattleManagerInstance;
    protected bool _isTimerWork = true;
    protected int _timer = 7;

    void Start()
    {
        // Hides the screen until Show; disabling stops the Timer started in OnEnable, and Show
        // re-enables the screen, which starts Timer again.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        UI.ToggleUI(gameObject, true);

        StartCoroutine("Timer");
    }

    void OnDisable()
    {
        StopCoroutine("Timer");
    }

    public void OpenResult(bool success)
    {
        if (!success)
        {
            UI.ToggleUI(gameObject, true);
            return;
        }

        BattleManagerInstance.StartFatalityAnimation();

        ClosePopup(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void OnClickOpen()
    {
        UI.ToggleUI(gameObject, false);

        if (ApplicationPlatform.IsEditor())
        {
            OpenResult(true);
        }
        else
        {
            // Freezes the countdown while the video plays, so Timer no longer decrements and
            // cannot close the popup on its own.
            _isTimerWork = false;
            GameAdManager.ShowVideoForReward(OpenResult, EasyMobile.AdLocation.ItemStore, "finish him", (isSuccess) =>
            {
                UI.ToggleUI(gameObject, true);
                ClosePopup(true);
            });
        }
    }

    public void ClosePopup(bool CheckForEndGame = true)
    {
        BattleManagerInstance.WasTryFinishFatality = true;

        if (CheckForEndGame)
        {
            BattleManagerInstance.CheckForEndGame();
        }

        Destroy(gameObject);
    }

    protected void UpdateCounterText()
    {
        CounterText.text = string.Format("{0}", _timer);
    }

    System.Collections.IEnumerator Timer()
    {
        UpdateCounterText();

        while (_timer > 0)
        {
            yield return new WaitForSeconds(1f);

            if (_isTimerWork)
            {
                _timer--;
                UpdateCounterText();
            }
        }

        if (_timer <= 0)
        {
            ClosePopup();
        }

        yield return null;
    }
}
