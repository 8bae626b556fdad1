/*
 * Serializable settings for the character offer: an on/off flag and a length in hours, 24 by
 * default.
 */
using System;
using UnityEngine;

[Serializable]
public class OfferCharacterConfig {
	public bool IsEnabled = true;
	public int Hours = 24;
}
