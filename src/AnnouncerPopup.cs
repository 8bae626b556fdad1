/*
 * Base for announcer popups. On enable it points its Canvas at the main camera. The close button
 * destroys the popup, and the play button first closes any open DailyQuestsPopup.
 */
using UnityEngine;

public abstract class AnnouncerPopup : MonoBehaviour
{
    private void OnEnable()
    {
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public virtual void OnCloseButtonClick()
    {
        Destroy(gameObject);
    }

    public virtual void OnPlayButtonClick()
    {
        DailyQuestsPopup dailyQuestsPopup = FindObjectOfType<DailyQuestsPopup>();
        if (dailyQuestsPopup != null)
        {
            dailyQuestsPopup.Close();
        }
        Destroy(gameObject);
    }
}
