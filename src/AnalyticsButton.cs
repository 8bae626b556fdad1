/*
 * Hooks the click event of a Button on this object or its children, and on each click reports the
 * button name to analytics, plus a screen change when both screen names are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnalyticsButton : MonoBehaviour {
    public string Name;
    public string LeavesScreen;
    public string EntersScreen;

	void Start () {
        var button = this.GetComponent<Button>();

        if (button == null)
            button = this.GetComponentInChildren<Button>();

        // If no Button is found, nothing is hooked and the component does nothing.
        if (button != null)
            button.onClick.AddListener(() =>
            {
                this.OnClick();
            });
	}

    void OnClick()
    {
        AnalyticsManager.Instance.ButtonPressed(Name);
        if (LeavesScreen != string.Empty && EntersScreen != string.Empty)
        {
            AnalyticsManager.Instance.ScreenChange(LeavesScreen, EntersScreen);
        }
    }
}
