/*
 * Serializable super-gift settings: an on/off flag and items that each name a gift type plus gold
 * and time values.
 */
using System;
using UnityEngine;

[Serializable]
public class SuperGiftItem {
	public string Type;
	public int GoldNumber;
	public int Minutes;
	public int Hours;
}

[Serializable]
public class SuperGiftConfig {
	/// <summary>
	/// Matched to gift types by Type in GameSettingsUpdate.ApplyUpdate.
	/// </summary>
	public SuperGiftItem[] Items;
	public bool IsEnabled = true;
}
