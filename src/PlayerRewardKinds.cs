/*
 * Concrete rewards, each pairing a counter source with a target and default display settings.
 * Constructor values act as defaults for new assets, and values saved in an asset replace them on
 * load. Kinds that do not override TotalNumber keep the base target 0, so they count as reached
 * once their counter is nonzero.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RewardHeadshot", menuName = "Rewards/Headshot")]
public class PlayerRewardHeadshot : PlayerReward
{
	public PlayerRewardHeadshot()
	{
		RewardType = PlayerRewardType.Headshot;
		IsSnowNumber = true;
		IsProgress = false;
		Coins = 10;
		PlaceForShowing = ShowPlace.InBattle;
	}

	public override int Number()
	{
		return Singleton<PlayerRewardManager>.Instance.GetHeadshotNumber();
	}
}

[CreateAssetMenuAttribute(fileName = "RewardTryHard", menuName = "Rewards/Try Hard")]
public class PlayerRewardTryHard : PlayerReward
{
	public PlayerRewardTryHard()
	{
		RewardType = PlayerRewardType.TryHard;
		IsSnowNumber = true;
		IsProgress = false;
		FirstRewardCoins = 100;
		Coins = 25;
		PlaceForShowing = ShowPlace.EndScreen;
	}

    public override void FormatText(UnityEngine.UI.Text Text, string Replacer)
    {
        base.FormatText(Text, Replacer);
        // The final text is Replacer with {percent} replaced by HealthPercent, which overwrites
        // what base.FormatText produced; with 50, "{percent}% health" becomes "50% health".
        Text.text = Replacer.Replace(@"{percent}", HealthPercent.ToString());
    }

    public override int Number()
	{
		return Singleton<PlayerRewardManager>.Instance.GetTryhardNumber();
	}

	/// <summary>
	/// Static, so one value is shared by every TryHard reward.
	/// </summary>
	public static int HealthPercent = 50;
}

[CreateAssetMenuAttribute(fileName = "RewardWin", menuName = "Rewards/Win")]
public class PlayerRewardWin : PlayerReward
{
	public PlayerRewardWin()
	{
		RewardType = PlayerRewardType.Win;
		IsSnowNumber = true;
		IsProgress = false;
		FirstRewardCoins = 100;
		Coins = 100;
		PlaceForShowing = ShowPlace.EndScreen;
	}

	public override int Number()
	{
		return Singleton<PlayerRewardManager>.Instance.GetWinsNumber();
	}
}

[CreateAssetMenuAttribute(fileName = "RewardWinStreak", menuName = "Rewards/WinStreak")]
public class PlayerRewardWinStreak : PlayerReward
{
	public PlayerRewardWinStreak()
	{
		RewardType = PlayerRewardType.WinStreak;
		IsSnowNumber = false;
		IsProgress = true;
		FirstRewardCoins = 500;
		Coins = 0;
		PlaceForShowing = ShowPlace.EndScreen;
	}

	public int WinStreakNumber = 5;

	/// <summary>
	/// The target comes from the asset and defaults to 5, while the count is the current win
	/// streak.
	/// </summary>
	public override int TotalNumber()
	{
		return WinStreakNumber;
	}

	public override int Number()
	{
		return Singleton<StatisticsManager>.Instance.WinStreakNumber;
	}
}

[CreateAssetMenuAttribute(fileName = "RewardShotSpree", menuName = "Rewards/Shot Spree")]
public class PlayerRewardShotSpree : PlayerReward
{
	public PlayerRewardShotSpree()
	{
		RewardType = PlayerRewardType.ShotSpree;
		IsSnowNumber = true;
		IsProgress = false;
		FirstRewardCoins = 100;
		Coins = 50;
		PlaceForShowing = ShowPlace.EndScreen;
	}

	public override int Number()
	{
		return Singleton<PlayerRewardManager>.Instance.GetShotSpreeNumber();
	}
}

[CreateAssetMenuAttribute(fileName = "RewardGoldCollector", menuName = "Rewards/Gold Collector")]
public class PlayerRewardGoldCollector : PlayerReward
{
    /// <summary>
    /// No PlaceForShowing is set, so it keeps the enum default AnyWhere. Progress is current gold
    /// over GoldNumber, so 4000 of 5000 fills 0.8.
    /// </summary>
    public PlayerRewardGoldCollector()
    {
        RewardType = PlayerRewardType.GoldCollector;
        IsSnowNumber = false;
        IsProgress = true;
        Coins = 100;
    }

    public int GoldNumber = 5000;

    public override int TotalNumber()
    {
        return GoldNumber;
    }

    public override int Number()
    {
        return Singleton<Player>.Instance.Gold;
    }
}

[CreateAssetMenuAttribute(fileName = "RewardZombieFamily", menuName = "Rewards/Zombie Family")]
public class PlayerRewardZombieFamily : PlayerReward
{
	public PlayerRewardZombieFamily()
	{
		RewardType = PlayerRewardType.ZombieFamily;
		IsSnowNumber = false;
		IsProgress = true;
		FirstRewardCoins = 100;
		PlaceForShowing = ShowPlace.MainMenu;
    }

    /// <summary>
    /// The target number of opened characters; left at 0, any opened character reaches it and
    /// Progress stays 0.
    /// </summary>
    public int ZombiesOpenedNumber = 0;

	public override int Number()
	{
		return Singleton<GameManager>.Instance.Config.GameSettings.NumberOpenedCharacters();
	}

	public override int TotalNumber()
	{
		return ZombiesOpenedNumber;
	}
}
