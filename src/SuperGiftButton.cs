/*
 * Menu button that opens the super gift popup through GameManager by name.
 */
using UnityEngine;
using UnityEngine.UI;


public class SuperGiftButton : MonoBehaviour {
	public void Open()
    {
        GameManager.Instance.ShowPopup("SuperGiftPopup");
    }
}
