/*
 * Offsets this RectTransform's local position by position once at start, only on iPhone X.
 */
using UnityEngine;

public class ChangeXPhonePosition : MonoBehaviour
{
	public Vector3 position;

	void Start()
	{
		if (ApplicationPlatform.IsIphoneX())
		{
			RectTransform rect = GetComponent<RectTransform>();
			if (rect != null)
			{
				rect.localPosition += position;
			}
		}
	}
}
