/*
 * Plays the shared click effect each time the Button on this object is clicked; an object without
 * a Button gets no listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour
{
	private void Start()
	{
		var btn = GetComponent<Button>();

		if (btn != null)
		{
			btn.onClick.AddListener(() => { OnClick(); });
		}
	}

	private void OnClick()
	{
		Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.Click);
	}
}
