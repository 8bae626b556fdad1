/*
 * Keeps the player's persistent state in CustomPlayerPrefs: selected character, gold, double-gold
 * state and the buyer flag. Setting Gold raises the static OnGoldChanged event with the new amount
 * and the difference. AddGold and RemoveGold wrap that setter with sounds, analytics, character
 * suggestions and reward checks. Double gold is on while a trial expiry lies in the future or the
 * stored flag is set, and AddGold doubles amounts only while matches are left.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using EasyMobile;

public class Player : Singleton<Player>
{					 
	/// <summary>
	/// Starts with an empty handler, so raising the event needs no null check.
	/// </summary>
	public static event Action<int, int> OnGoldChanged = (a, b) => { }; // Action<new, difference>
	
	public CharacterData CurrentCharacter
	{
		get
		{
			CharacterData res = Singleton<GameManager>.Instance.Config.GameSettings.GetCharacter(CustomPlayerPrefs.GetString("Character"));

			// An unknown or cleared stored name falls back to the first configured character,
			// which is also marked opened.
			if (res == null)
			{
				Singleton<GameManager>.Instance.Config.GameSettings.Characters[0].Opened = true;
				res = Singleton<GameManager>.Instance.Config.GameSettings.Characters[0];
			}

			return res; 
		}
		set
		{
			if (CurrentCharacter != value)
				CustomPlayerPrefs.SetString("Character", value.Name);
		}
	}

	public int Gold
	{
		get { return CustomPlayerPrefs.GetInt("Gold", 1600); }
		set
		{
			if (Gold == value)
				return;

			// Example: going from 100 to 350 stores 350 and reports a difference of 250; negative
			// values are stored as 0.
			int difference = value - Gold;
			value = Mathf.Max(value, 0);
			CustomPlayerPrefs.SetInt("Gold", value);
			OnGoldChanged(value, difference);
		}
	}

    public DateTime TryDoubleGoldExpired
    {
        get { return CustomPlayerPrefs.GetDateTime("TryDoubleGoldExpired", DateTime.MinValue); }
        set { CustomPlayerPrefs.SetDateTime("TryDoubleGoldExpired", value); }
    }

    public bool DoubleGold
    {
        // Either source turns it on: a trial started by TryDobleGold until its expiry, or the
        // stored flag, which Restore sets when the double_gold product is owned.
        get { return TryDoubleGoldExpired >= DateTime.Now || CustomPlayerPrefs.GetBool("DoubleGold"); }
        set
        {
            if (DoubleGold == value)
                return;

            CustomPlayerPrefs.SetBool("DoubleGold", value);
            // Turning it on refills the match counter that AddGold counts down.
            if (value) DoubleGoldMatchesLeft = Singleton<GameManager>.Instance.Config.GameSettings.DoubleGoldMatches;
        }
    }

    public void TryDobleGold(TimeSpan Span)
    {
        TryDoubleGoldExpired = DateTime.Now + Span;
        Singleton<Player>.Instance.DoubleGoldMatchesLeft = Singleton<GameManager>.Instance.Config.GameSettings.DoubleGoldMatches;
    }

    public int DoubleGoldMatchesLeft
    {
        get { return CustomPlayerPrefs.GetInt("DoubleGoldMatchesLeft"); }
        set
        {
            if (DoubleGoldMatchesLeft == value)
                return;

            CustomPlayerPrefs.SetInt("DoubleGoldMatchesLeft", value);
        }
    }

    public bool Buyer
    {
        get { return CustomPlayerPrefs.GetBool("Buyer", false); }
        set
        {
            if (Buyer == value)
                return;

            CustomPlayerPrefs.SetBool("Buyer", value);
        }
    }

	[ContextMenu("Add 1000 Gold")]
	public void TestAddGold()
	{
		AddGold(1000);
	}
	
	[ContextMenu("Add 100 Gold")]
	public void TestAddGold2()
	{
		AddGold(100);
	}
	
	[ContextMenu("Remove All Gold")]
	public void TestZeroGold()
	{
		RemoveGold(Gold);
	}

	public void AddGold(int amount, bool suggest_character = true)
	{
		// Each AddGold call while matches remain uses up one match, and the last one clears the
		// stored flag. Example: with 2 left and DoubleGold on, adding 50 adds 100 and leaves 1.
		if (DoubleGoldMatchesLeft > 0)
		{
			amount = DoubleGold ? amount * 2 : amount;
			DoubleGoldMatchesLeft--;
			if (DoubleGoldMatchesLeft <= 0)
				DoubleGold = false;
		}
		
		Gold += amount;

		if (amount > 0)
			Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RewardGold);

		Singleton<AnalyticsManager>.Instance.GoldAddedEvent(amount);

		if (suggest_character)
			Singleton<GameManager>.Instance.SuggestCharacter();
		
		Singleton<PlayerRewardManager>.Instance.AddGold(amount);
		Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
	}

	public void RemoveGold(int amount)
	{
		Singleton<SoundManager>.Instance.PlayEffect(Singleton<GameManager>.Instance.Config.GameSettings.SpendSound);
		// Clamped at zero, so removing more than the balance empties it.
		Gold = Mathf.Max(Gold - amount, 0);
		Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
	}

	public void ClearProgress()
	{
		CustomPlayerPrefs.SetString("Character", string.Empty);
		Gold = 0;
        TryDoubleGoldExpired = DateTime.MinValue;
    }

    public void Restore()
    {
        if (EasyMobile.InAppPurchasing.IsProductOwned("double_gold"))
            DoubleGold = true;
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
    }
}
