using UnityEngine;
using UnityEngine.UI;

public class GoldCounter : MonoBehaviour
{
	public int GoldNumber;
	public Text GoldText;

	public int GoldSpeedChange;

	private int _showedGoldNumber;

	public int ShowedGoldNumber
	{
		get { return _showedGoldNumber; }

		set
		{
			_showedGoldNumber = value;

			GoldText.text = string.Format("+{0} зол.".Localized(), value);
		}
	}

	private void FixedUpdate()
	{
		if (ShowedGoldNumber != GoldNumber)
		{
			// Steps by GoldSpeedChange each physics tick until it equals GoldNumber. If the gap is
			// not a multiple of the step, or the step points the wrong way, it never stops.
			ShowedGoldNumber += GoldSpeedChange;
		}
	}
}
