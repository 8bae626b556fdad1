/*
 * Shows one roulette reward slot and animates it when it wins. Init fills the icon and label from
 * the item type. Reward starts a coroutine that scales the slot along RewardCurve for
 * RewardDuration seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RouletteItem : MonoBehaviour 
{
	public Sprite GoldIcon;
	public Text Text;
	public Image Icon;
	public ItemConfiguration Item;
	public bool IsWinning;

	public AnimationCurve RewardCurve;
	public float RewardDuration;

	public void Init(ItemConfiguration item, bool winning)
	{
		Item = item;
		IsWinning = winning;
		switch (Item.ItemType)
		{
		case ItemType.Gold:
			Icon.sprite = GoldIcon;
			Text.text = string.Format ("x {0}", Item.Value);
			break;
		case ItemType.Character:
			// Character items flagged OnlyGold are shown as a gold amount. Other character items
			// show the character's localized title, or its Name when the title is empty.
			if (Item.OnlyGold) {
				Icon.sprite = GoldIcon;
				Text.text = string.Format ("x {0}", Item.Value);
			} else {
				CharacterData character = GameManager.Instance.Config.GameSettings.GetCharacter (Item.RealName);

				Text.text = character.Title == string.Empty ? character.Name :character.Title.Localized ();
				Icon.sprite = character.OpenedPreviewIcon;

			}

			break;
		default:
			break;
		}
	}

	public void Reward()
	{
		StartCoroutine (AnimateReward());
	}

	IEnumerator AnimateReward()
	{
		float journey = 0;

		RectTransform rt = GetComponent<RectTransform> ();
		Vector3 initial_scale = rt.localScale;

		// The percent is clamped to 0..1, so the last frame samples the curve at 1. The original
		// scale is restored afterwards, whatever value the curve ends on.
		while (journey <= RewardDuration) {
			journey += Time.deltaTime;
			float percent = Mathf.Clamp01(journey / RewardDuration);

			float curvePercent = RewardCurve.Evaluate (percent);
			
			rt.localScale = initial_scale * curvePercent;

			yield return null;
		}

		rt.localScale = initial_scale;
	}
}
