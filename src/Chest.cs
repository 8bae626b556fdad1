/*
 * Reward items for chests and the daily calendar, plus the timers that gate them. A chest draws
 * one item by weighted random pick and lists the others after it. CheckPlayer then resolves each
 * item and turns a character reward with no available character into gold. Chest cooldowns, the
 * daily day index and claim time, and the boost-lock counters are all kept in CustomPlayerPrefs,
 * and a reward is available once its stored time has passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

// ReSharper disable InconsistentNaming

[Serializable]
public class ItemConfiguration
{
	public ItemType ItemType;

	public string Name;
	public int Value;
	public Sprite Icon;

	[NonSerialized]
    public bool OnlyGold;

    [NonSerialized]
	public string RealName;

    /// <summary>
    /// A character reward shows the resolved character's opened preview, or null if RealName
    /// matches no character; gold and chest items use Icon.
    /// </summary>
    public Sprite GameIcon
    {
		get
		{
			if (ItemType == ItemType.Character && !OnlyGold)
			{
				CharacterData character = Singleton<GameManager>.Instance.Config.GameSettings.GetCharacter(RealName);
				if (character != null)
				{
					return character.OpenedPreviewIcon;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return Icon;
			}
		}
    }

	public ItemType RealItemType
	{
		get
		{
			if (ItemType == ItemType.Gold || OnlyGold)
				return ItemType.Gold;
			if (ItemType == ItemType.Character)
            {
				CharacterData data = Singleton<GameManager>.Instance.Config.GameSettings.GetCharacter(RealName);
				return ItemType.Character;
			}
			if (ItemType == ItemType.Chest)
				return ItemType.Chest;

			return ItemType.Gold;
		}
	}

	public string GameTitle
	{
		get
		{
			// Spaces in the format are literal group separators, and the leading unused ones are
			// trimmed: 12500 becomes "12 500", and a Value of 0 gives an empty string.
			if (RealItemType == ItemType.Gold || OnlyGold)
				return Value.ToString("# ### ### ### ###").Trim();
			if (RealItemType == ItemType.Character)
			{
				CharacterData data = Singleton<GameManager>.Instance.Config.GameSettings.GetCharacter(RealName);
				return data.Title != string.Empty ? data.Title.Localized() : data.Name;
			}
			if (RealItemType == ItemType.Chest)
				return string.Format ("Chest").Localized();
			return Name;
		}
	}
	
	/// <summary>
	/// Must run before the display properties and GiveToPlayer, because RealName and OnlyGold are
	/// NonSerialized and hold defaults after loading. For a character item, the first character
	/// returned for group Name becomes the prize; if the group returns none, the item is rewritten
	/// as a gold reward.
	/// </summary>
	public void CheckPlayer()
	{
        switch (ItemType)
		{
            case ItemType.Gold:
				RealName = "gold_" + Value.ToString();
				break;
            case ItemType.Character:
				List<CharacterData> chars = Singleton<GameManager>.Instance.Config.GameSettings.GetCharacterGroup(Name, true, true);
				if (chars.Count > 0)
                {
					OnlyGold = false;
					RealName = chars[0].Name;
				}
				else
				{
					// The conversion changes ItemType itself, so later calls take the Gold branch.
					// A missing icon falls back to the gold_pile resource, and a zero Value
					// becomes 200 gold.
					ItemType = ItemType.Gold;
					OnlyGold = true;
					RealName = "gold_" + Value.ToString();
					if (Icon == null)
						Icon = Resources.Load<Sprite>("Icons/gold_pile");
					if (Value == 0)
						Value = 200;
				}
				break;
		    case ItemType.Chest:
				RealName = "Chest";
				break;
		}
	}

	/// <summary>
	/// Gold and character rewards finish at once and call onFinished(false) synchronously. A chest
	/// reward opens the chest popup and calls onFinished only when that popup's OnFinished fires;
	/// if the popup has no ChestPopup component, the callback is never called.
	/// </summary>
	public void GiveToPlayer(bool mute_sounds = false, Action<bool> onFinished = null)
	{
        switch (ItemType)
        {
            case ItemType.Gold:
                {
                    if (mute_sounds)
                    {
                        Singleton<Player>.Instance.AddGold(Value);
                    }
                    else
                    {
                        Singleton<Player>.Instance.AddGold(Value);
                        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RewardGold, 1, 0);
                    }
                    if (onFinished != null)
                        onFinished(false);
                }
                break;

            case ItemType.Character:
                if (OnlyGold)
                {
                    Singleton<Player>.Instance.AddGold(Value);
                    if (!mute_sounds)
                    {
                        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RewardGold, 1, 0);
                    }
                }
                else
                {
                    Singleton<GameManager>.Instance.AddNewCharacter(RealName);
                    if (!mute_sounds)
                    {
                        Singleton<SoundManager>.Instance.PlayEffect(new AudioClip[] { Singleton<GameManager>.Instance.Config.GameSettings.Wow1Sound, Singleton<GameManager>.Instance.Config.GameSettings.Wow2Sound });
                    }
                }
                if (onFinished != null)
                    onFinished(false);
                break;
            case ItemType.Chest:
                {
                    GameObject chestPopUp = Singleton<GameManager>.Instance.ShowChestPopup(string.Empty, "menu");
                    if (onFinished != null)
                    {
                        ChestPopup chestPopUpComponent = chestPopUp.GetComponent<ChestPopup>();
                        if (chestPopUpComponent != null)
                            chestPopUpComponent.OnFinished += () => { onFinished(false); };
                    }
                }
                break;
        }
    }
}

[Serializable]
public class ChestItemConfiguration
{
    public ItemConfiguration Item;
    /// <summary>
    /// A relative weight, not a fraction: weights 1 and 3 give the two items 25% and 75% chances.
    /// </summary>
    public float Probability;
}

[Serializable]
public class DailyConfiguration
{
	public ItemConfiguration[] Days;
    public int Timer = 3600;

    public int CurrentDay
    {
		get
		{
			return CustomPlayerPrefs.GetInt("DailyCurrentDay", 0);
		}
	}

    public bool IsAlreadyUnlockDailyNextDay
    {
        get
        {
            return CustomPlayerPrefs.GetBool("IsAlreadyUnlockDailyNextDay", false);
        }
        set
        {
            CustomPlayerPrefs.SetBool("IsAlreadyUnlockDailyNextDay", value, true);
        }
    }

    public int OpenedDailyNumber
    {
        get
        {
            return CustomPlayerPrefs.GetInt("OpenedDailyNumber", 0);
        }
        set
        {
            CustomPlayerPrefs.SetInt("OpenedDailyNumber", value, true);
        }
    }

    public bool IsAvailableUnlockNextDay
    {
        get
        {
            // With nothing stored, the default is now, whose date is today's midnight, so
            // unlocking reports available. Only the date part of the stored time matters.
            DateTime dt = CustomPlayerPrefs.GetDateTime("DailyUnlockNextDayDateTime", DateTime.Now);
            return DateTime.Now >= dt.Date;
        }
    }

    /// <summary>
    /// Sets the unlock time one day before the next-claim time: a claim due at tomorrow midnight
    /// gives today midnight, so unlocking is available now. DisableDailyUnlockNextDay stores the
    /// claim time itself, so unlocking opens only when that day begins.
    /// </summary>
    public void ResetDailyUnlockNextDay()
    {
        DateTime dt = CustomPlayerPrefs.GetDateTime("Daily", DateTime.Today.AddDays(-1));
        CustomPlayerPrefs.SetDateTime("DailyUnlockNextDayDateTime", dt.AddDays(-1), true);
    }

    public void DisableDailyUnlockNextDay()
    {
        CustomPlayerPrefs.SetDateTime("DailyUnlockNextDayDateTime", CustomPlayerPrefs.GetDateTime("Daily", DateTime.Now), true);
    }

	public bool IsLastDay()
	{
		// True from the final index onward: with 7 Days, index 6 is the last, and NextDay then
		// wraps to 0.
		return CurrentDay >= Days.Length - 1;
	}

	public void NextDay()
	{
		if (IsLastDay())
		{
			CustomPlayerPrefs.SetInt("DailyCurrentDay", 0, true);
		}
		else
		{
			CustomPlayerPrefs.SetInt("DailyCurrentDay", CurrentDay + 1, true);
		}
	}

    public void ClaimReward()
    {
        // Advances the day first, then sets the next claim to tomorrow's midnight, whatever the
        // time of the claim.
        NextDay();
        CustomPlayerPrefs.SetDateTime("Daily", DateTime.Today.AddDays(1), true);
    }
		
	public ItemConfiguration CurrentPrize()
	{
		return Days[CurrentDay];
	}

	public DateTime NextPrizeDateTime()
	{
        // An unset key defaults to yesterday, so a fresh install has the daily available at once.
        return CustomPlayerPrefs.GetDateTime("Daily", DateTime.Today.AddDays(-1));
	}

	public TimeSpan TimeToDaily()
	{
		DateTime nextPrize = NextPrizeDateTime();
		DateTime now = DateTime.Now;
		return nextPrize - now;
	}

	public bool DailyAvailable()
	{
		return TimeToDaily().TotalSeconds <= 0;
	}

	public void ResetDaily()
	{
        DateTime dt = CustomPlayerPrefs.GetDateTime("Daily", DateTime.Today.AddDays(-1));
        // Moves the stored claim time back one day, so a claim due at tomorrow midnight becomes
        // due at today midnight and DailyAvailable turns true.
        CustomPlayerPrefs.SetDateTime("Daily", dt.AddDays(-1), true);
	}
}

[Serializable]
public class ChestConfiguration
{
    public string Name;

    public bool Enabled;

    public ChestItemConfiguration [] Items;

    public int Timer = 900; // in seconds

    /// <summary>
    /// Returns every configured item once, with the drawn item at index 0 and the others in
    /// shuffled order. The weights are summed and a value is drawn in [0, sum]. A running total
    /// then picks the first positive-weight item whose total reaches the draw: with weights 1 and 3
    /// and a draw of 2.5, the totals 1 and then 4 select the second item.
    /// </summary>
    public List<ItemConfiguration> GetItems()
    {
        List<ItemConfiguration> result = new List<ItemConfiguration>();

        #region random item

        ItemConfiguration foundItem = null;

        float sum = 0;
        foreach (var chestItem in Items)
        {
            sum += chestItem.Probability;
        }

        float rand = Random.Range(0f, sum);

        sum = 0;
        foreach (var chestItem in Items)
        {
            sum += chestItem.Probability;
            // A draw equal to the total still finds the last weighted item. If the sum is zero, no
            // item has weight, so foundItem stays null and CheckPlayer throws.
            if (rand <= sum && chestItem.Probability > 0)
            {
                foundItem = chestItem.Item;
                break;
            }
        }

        #endregion

        #region all items

        foreach (var chestItem in Items)
        {
            // Compared by reference, so every entry holding the winner's Item object is left out,
            // even if that object is listed twice.
            if (chestItem.Item != foundItem)
            {
                result.Add(chestItem.Item);
            }
        }

        result.Shuffle();

        #endregion

        result.Insert(0, foundItem);
		
        foreach (var item in result) {
            item.CheckPlayer();
        }

        return result;
    }

    protected string GetChestName(string postfix = "")
    {
        return string.Format("Chest_{0}{1}", Name, postfix);
    }

    public DateTime NextChestDateTime()
    {
        // The key is Chest_ plus Name, and an unset time of MinValue makes a new chest available
        // at once.
        return CustomPlayerPrefs.GetDateTime(GetChestName(), DateTime.MinValue);
    }

    public TimeSpan TimeToChest()
    {
        DateTime nextChest = NextChestDateTime();
        DateTime now = DateTime.Now;
        return nextChest - now;
    }

    public void ResetChest()
    {
        // Backdating by twice Timer keeps the chest available: with Timer 900, the stored time is
        // 30 minutes ago. Any BonusContainer in the scene is told to reset as well.
        CustomPlayerPrefs.SetDateTime(GetChestName(), DateTime.Now - TimeSpan.FromSeconds(Timer * 2), true);
		BonusContainer bonusContainer = UnityEngine.Object.FindObjectOfType<BonusContainer>();
		if (bonusContainer != null)
		{
			bonusContainer.ResetChest();
		}
    }

    public bool ChestAvailable()
    {
        return TimeToChest().TotalSeconds <= 0;
    }

    public void ChestOpened()
    {
        CustomPlayerPrefs.SetDateTime(GetChestName(), DateTime.Now + TimeSpan.FromSeconds(Timer), true);
    }

    // boost chest time

    public void BoostChestLock()
    {
        // The lock counts down: it is set to 2, each BoostChestKnock subtracts 1, and after two
        // knocks IsBoostChestUnlock reports true at 0 or below.
        CustomPlayerPrefs.SetInt(GetChestName("Lock"), 2, true);
    }

    public void BoostChestKnock()
    {
        CustomPlayerPrefs.SetInt(GetChestName("Lock"), CustomPlayerPrefs.GetInt(GetChestName("Lock")) - 1, true);
    }

    public void BoostChestUnlock()
    {
        CustomPlayerPrefs.SetInt(GetChestName("Lock"), 0, true);
    }

    public bool IsBoostChestUnlock()
    {
        return CustomPlayerPrefs.GetInt(GetChestName("Lock")) <= 0;
    }
}


[CreateAssetMenu]
public class ChestAndDailySettings : ScriptableObject
{
	public List<ChestConfiguration> Chests;
	public DailyConfiguration Daily;

	public int MatchesForDaily = 1;

    public void ResetChests()
    {
        foreach (var c in Chests)
        {
            c.ResetChest();
        }
    }

    public void UnlockBoostChests()
    {
        foreach (var c in Chests)
            c.BoostChestUnlock();
    }

	public ChestConfiguration GetChestLevel()
	{
        // A uniform pick; the int overload of Random.Range excludes the upper bound, so indices
        // run from 0 to Count - 1.
        return Chests[Random.Range(0, Chests.Count)];
	}

	public ChestConfiguration GetChest(string name)
	{
        foreach (var ch in Chests)
            if (ch.Name == name) return ch;
        return Chests[0];
	}
}
