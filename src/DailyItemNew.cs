/*
 * Shows one day of the daily rewards strip. Init stores the reward config and calls UpdateState,
 * which derives the day's flags from the page and current day; UpdateDailyItem then sets the
 * backgrounds, day label and reward icon and text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyItemNew : MonoBehaviour
{
	private DailyPopupNew 	_dailyPopup;
	private ItemConfiguration _itemConfig;

	public  DailyItemOrigin ItemOrigin;

	public  Color 			TextToday;
	public 	Color 			TextOpened;

	public 	Image 			BG_NotDone;
	public 	Image 			BG_Done;
	public 	Image 			TodayBG;
	public  Text 			DayText;

	public 	List<Text>		MainTexts = new List<Text>();
	public	List<Image> 	MainImages = new List<Image>();

	public  RectTransform 	Origin;

	public  bool 			IsToday;
	public  bool 			IsOpened;

	public 	int 			Day;

	public 	ItemConfiguration ItemConfig
	{
		get{ return _itemConfig; }
	}

	/// <summary>
	/// Matches images by a substring of their GameObject name, so one call can switch several
	/// elements.
	/// </summary>
	protected void ToggleImageElement(string elementName, bool isActive)
	{
		foreach (Image im in MainImages)
		{
			if (im.name.Contains(elementName))
			{
				im.gameObject.SetActive(isActive);
			}
		}
	}

	protected void SetMainText(string newText)
	{
		foreach (Text t in MainTexts)
		{
			t.text = newText;
		}
	}

	protected void SetMainImage(Sprite newImage)
	{
		foreach (Image im in MainImages)
		{
			im.sprite = newImage;
		}
	}

	/// <summary>
	/// All backgrounds are hidden first so exactly one state background shows afterward; the reward
	/// is revealed only when IsOpened or IsToday, and types other than Character, Chest and Gold
	/// leave the element toggles as they were.
	/// </summary>
	protected void UpdateDailyItem()
	{
		DayText.text = string.Format("Day {0}".Localized(), Day );
		BG_NotDone.gameObject.SetActive(false);
		BG_Done.gameObject.SetActive(false);
		TodayBG.gameObject.SetActive (false);
		DayText.color = !IsOpened ? TextOpened : TextToday;

		if (IsToday)
		{
			DayText.gameObject.SetActive(false);
			TodayBG.gameObject.SetActive (true);

			ItemOrigin.Activate();
		}
		else
		{
			DayText.gameObject.SetActive(true);
			BG_Done.gameObject.SetActive(!IsOpened);
			BG_NotDone.gameObject.SetActive(IsOpened);
		}

		if (IsOpened || IsToday)
		{
			_itemConfig.CheckPlayer();
			SetMainImage(_itemConfig.GameIcon);
			switch (_itemConfig.RealItemType)
			{
			case ItemType.Character:
				SetMainText("Character".Localized());
				ToggleImageElement("Character", true);
				ToggleImageElement("Item", false);
				break;
			case ItemType.Chest:
			case ItemType.Gold:
				SetMainText(_itemConfig.GameTitle);
				ToggleImageElement("Character", false);
				ToggleImageElement("Item", true);
				break;
			default:
				break;
			}
		}
		else
		{
			ToggleImageElement("Character", false);
			ToggleImageElement("Item", false);
		}
	}

	/// <summary>
	/// Pages after cur_day are IsOpened and the matching page IsToday; Day is one-based, so page 2
	/// with cur_day 2 shows as today, Day 3.
	/// </summary>
	public void UpdateState(int page, int cur_day)
	{
		IsOpened = page > cur_day;
		IsToday = page == cur_day;
		Day = page + 1;
		UpdateDailyItem();
	}

	public void Init(ItemConfiguration config, DailyPopupNew daily_popup, int page, int cur_day)
	{
		// The config is stored before UpdateState because UpdateDailyItem reads it.
		_dailyPopup = daily_popup;
		_itemConfig = config;
		UpdateState(page, cur_day);
	}


}
