/*
 * Per-character configuration asset holding presentation, prices, combat stats, sounds and
 * effects, plus ownership state stored in CustomPlayerPrefs. Every stored key is Name plus a
 * suffix, so renaming a character detaches it from its saved purchase, counters and timed unlocks.
 * Opened combines a permanent bought flag, two expiry timestamps and the subscription status into
 * one answer.
 */
using UnityEngine;
using EasyMobile;
using System;

[CreateAssetMenu]
public class CharacterData : ScriptableObject
{
	[Space(10)]
	public string Name;
	public bool Enabled;
	public string Group;
	public string Title;
	public Sprite Icon;
	public Sprite GameIcon;
	public Sprite OpenedPreviewIcon;
	[Multiline]
	public string Description;
	public int GoldValue = 0;
	public bool CanBeBoughtWithMoney = true;
	public CharacterOpenType OpenType;
	public int OpenTypeValue;

	[Space(10)]
	public GameObject CharacterPrefab;
	
	[Space(10)]
	public int Health = 100;
	
	public WeaponData WeaponData;
	public WeaponData FatalityWeaponData;

	[Space(10)]
	public AudioClip [] GreetingSound;
	public AudioClip [] Greeting2Sound;
	public AudioClip [] ThrowSound;
	public AudioClip [] HurtSound;
	public AudioClip [] DeathSound;
	public AudioClip [] AimSound;

	[Space(10)]
	public GameObject StickEffect;
	public GameObject HitEffect;

	public string ProductName
	{ get { return Name; } }

	public string MoneyValue
	{ get { string value = GameManager.GetProductLocalizedString(Name); return value; } }

	public int FriendsInvited { get { return CustomPlayerPrefs.GetInt(Name + "FB", 0); } set { CustomPlayerPrefs.SetInt(Name + "FB", value, true); } }
	public int Shares { get { return CustomPlayerPrefs.GetInt(Name + "Shares", 0); } set { CustomPlayerPrefs.SetInt(Name + "Shares", value, true); } }
	public int AdsWatched { get { return CustomPlayerPrefs.GetInt(Name + "Ads", 0); } set { CustomPlayerPrefs.SetInt(Name + "Ads", value, true); } }

	/// <summary>
	/// Checked in this order: an unexpired offer, an unexpired super gift, the stored bought flag,
	/// then, for Subscription characters not bought, the live subscription state. The setter writes
	/// only the bought flag, so timed and subscription openings survive Opened = false.
	/// </summary>
	public bool Opened
	{
		get
		{
			bool opened = CustomPlayerPrefs.GetBool(Name + "Bought", false);
			if (IsOpenedByOffer)
            {
                return true;
			}
			if (IsOpenedBySuperGift)
			{
				return true;
			}
			if (opened == false && OpenType == CharacterOpenType.Subscription)
            {
                return Singleton<StatisticsManager>.Instance.IsDiamondMembershipSubscribed;
			}
            return opened;
		}
		set
		{
			CustomPlayerPrefs.SetBool(Name + "Bought", value, true);
		}
	}

	public bool IsOpenedByOffer
	{
		get
		{
			DateTime offered = CustomPlayerPrefs.GetDateTime(Name + "Offered", DateTime.MinValue);
			// Open while the stored expiry lies in the future; the MinValue default means it was
			// never offered.
			return offered > DateTime.Now;
		}
	}

	public bool IsOpenedBySuperGift
	{
		get
		{
			DateTime superGift = CustomPlayerPrefs.GetDateTime(Name + "SuperGift", DateTime.MinValue);
			return superGift > DateTime.Now;
		}
	}

	public void OpenBySuperGift(TimeSpan span)
	{
		// Each call replaces the expiry with now plus span and does not extend a running one; a
		// 24-hour span keeps the character open until this time tomorrow.
		CustomPlayerPrefs.SetDateTime(Name + "SuperGift", DateTime.Now + span, true);
	}

	public void OpenByOffer(TimeSpan span)
    {
		CustomPlayerPrefs.SetDateTime(Name + "Offered", DateTime.Now + span, true);
    }

    public void ClearOffer()
    {
		CustomPlayerPrefs.SetDateTime(Name + "Offered", DateTime.MinValue, true);
    }

	public void ClearSuperGift()
	{
		CustomPlayerPrefs.SetDateTime(Name + "SuperGift", DateTime.MinValue, true);
	}

    public void Restore()
	{
		// Sets the bought flag only when the store reports the product named Name as owned, and
		// never clears it.
		if (InAppPurchasing.IsProductOwned(Name))
		{
			Opened = true;
		}
	}

	public bool IsOpenBySubscription()
	{
		return OpenType == CharacterOpenType.Subscription;
	}

	public bool CanBeBoughtWithGold()
	{
        return (OpenType == CharacterOpenType.Gold) && (Singleton<Player>.Instance.Gold >= GoldValue);
	}

    public string OpenTypeAsString()
    {
        switch (OpenType)
        {
            case CharacterOpenType.ChestOnly:
                return "Only in chests".Localized();
            case CharacterOpenType.DailyOnly:
                return "Only in daily".Localized();
            case CharacterOpenType.MoneyOnly:
                return "Only for money".Localized();
            case CharacterOpenType.Subscription:
                return "For VIP users".Localized();
            default: break;
        }
        // Gold and any other open type fall through to the plain price, so GoldValue 1500 gives
        // "1500".
        return string.Format("{0}", GoldValue);
    }
}
