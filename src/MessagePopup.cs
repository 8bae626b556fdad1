/*
 * Shows a title and message with close buttons that can be locked, and stays in GameManager's
 * Messages list until a non-forced close removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MessagePopup : MonoBehaviour {
    public Canvas Canvas;
    public Text Title;
    public Text Message;
    public Button CloseButton;
    public Button XCloseButton;

    protected Action<bool> _onCloseCallback;

    bool _allow_to_close = true;

    public void ShowMessage(string title, string message, bool allow_to_close = true, Action<bool> onCloseCallback = null) {
        _allow_to_close = allow_to_close;
        _onCloseCallback = onCloseCallback;

        // Adds 10 to the sorting order per entry in Messages, e.g. 20 with two entries, so later
        // popups draw above earlier ones.
        Canvas.sortingOrder += Singleton<GameManager>.Instance.Messages.Count * 10;
        Title.text = title;
        Message.text = message;

        if (!allow_to_close) {
            CloseButton.gameObject.SetActive(false);
            XCloseButton.gameObject.SetActive(false);
        }
        else {
            CloseButton.gameObject.SetActive(true);
            XCloseButton.gameObject.SetActive(true);
        }
    }

    public void AllowToClose() {
        _allow_to_close = true;
    }

    /// <summary>
    /// The callback gets force on every call, including calls that then return because closing
    /// isn't allowed.
    /// </summary>
    public void ClosePopup(bool force = false) {
        if (_onCloseCallback != null) {
            _onCloseCallback(force);
        }
        if (!_allow_to_close && !force) {
            return;
        }
        // A forced close destroys the popup without removing it from Messages.
        if (!force) {
            Singleton<GameManager>.Instance.Messages.Remove(this);
        }
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
