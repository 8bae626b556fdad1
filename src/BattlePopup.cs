/*
 * A simple popup that hides itself on start and is shown or hidden by Open and Close, which only
 * toggle its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using EasyMobile.UI;

public class BattlePopup : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        this.gameObject.SetActive(false);
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void Open()
    {
        this.gameObject.SetActive(true);
    }
}
