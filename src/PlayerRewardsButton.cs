/*
 * Shows or hides the button's mark object when asked.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class PlayerRewardsButton : MonoBehaviour
{
	public GameObject MarkContainer;

	public void ToggleMark(bool IsMark)
	{
		MarkContainer.SetActive(IsMark);
	}
}
