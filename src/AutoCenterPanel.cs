/*
 * Snaps the object's RectTransform to a zero anchored position once, on start.
 */
using UnityEngine;

public class AutoCenterPanel : MonoBehaviour {

	private void Start () {
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
}
