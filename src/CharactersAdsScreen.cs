/*
 * Cycles the player's current character through the configured character list, wrapping at both
 * ends, and asks the showcase to redraw it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class CharactersAdsScreen : MonoBehaviour
{
	public int currentCharacterIndex = 0;
	public CurrentCharacterShowcase showcase;

	public void OnClickPrev()
	{
		currentCharacterIndex--;

		// Stepping back from 0 wraps to the last index; with 5 characters, 0 becomes 4.
		if (currentCharacterIndex < 0)
		{
			currentCharacterIndex = GameManager.Instance.Config.GameSettings.Characters.Count - 1;
		}

		Player.Instance.CurrentCharacter = GameManager.Instance.Config.GameSettings.Characters[currentCharacterIndex];
		showcase.GetComponent<CurrentCharacterShowcase>().UpdateCharacter(false);
    }

	public void OnClickNext()
	{
		currentCharacterIndex++;
		// Stepping past the end wraps to 0; with 5 characters, 4 becomes 0.
		if (currentCharacterIndex >= GameManager.Instance.Config.GameSettings.Characters.Count)
		{
			currentCharacterIndex = 0;
		}

		Player.Instance.CurrentCharacter = GameManager.Instance.Config.GameSettings.Characters[currentCharacterIndex];
		showcase.GetComponent<CurrentCharacterShowcase>().UpdateCharacter(false);
	}
}
