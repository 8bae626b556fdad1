/*
 * Animates a UI gold readout: each physics tick the shown number moves toward GoldNumber by the
 * size of GoldSpeedChange, and every change rewrites GoldText through a localized format pattern.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldCounter : MonoBehaviour
{
	public int GoldNumber;
	public Text GoldText;

	/// <summary>
	/// Only the magnitude is used, so -10 and 10 step alike, and 0 never moves the readout.
	/// </summary>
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
			// Steps by GoldSpeedChange each physics tick toward GoldNumber and stops on it.
			ShowedGoldNumber = ShowedGoldNumber < GoldNumber
				? Mathf.Min(ShowedGoldNumber + Mathf.Abs(GoldSpeedChange), GoldNumber)
				: Mathf.Max(ShowedGoldNumber - Mathf.Abs(GoldSpeedChange), GoldNumber);
		}
	}
}
