/*
 * Base for daily missions: each subtype reports progress through GetNumber and a description, a
 * mission completes when progress reaches TotalNumber, and its claimed state is kept in
 * CustomPlayerPrefs per mission type.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DailyMission
{
	public enum MissionType
	{
		BountyHunter,
		Bullseye,
		CharacterWin,
		DealDamage,
		DifferentCharactersWin,
		Fatality,
		GoldCollector,
		Headshot,
		TryHard,
		Win,
	}

	public string TypeString;
	public MissionType Type;
	protected string Description;
	public int TotalNumber;
	public int RewardGoldNumber;

	public static Dictionary<MissionType, DailyMission> Map;

	public virtual string GetDescriptions()
	{
		return Description;
	}

	public virtual int GetNumber()
	{
		return 0;
	}

	/// <summary>
	/// For example, TotalNumber 3 with progress 3 counts as completed.
	/// </summary>
	public bool IsCompleted()
	{
		return TotalNumber <= GetNumber();
	}

	public void Grab()
	{
		IsClaimed = true;
		Player.Instance.AddGold(RewardGoldNumber);
	}

	/// <summary>
	/// Builds one shared instance per type on first use, copies this mission's target and reward
	/// onto it and returns it, so later calls for the same type overwrite those values.
	/// </summary>
	public DailyMission Fabric()
	{
		if (Map == null)
		{
			Map = new Dictionary<MissionType, DailyMission>()
			{
				{ MissionType.BountyHunter, new DailyBountyHunter() },
				{ MissionType.Bullseye, new DailyBullseye() },
				{ MissionType.CharacterWin, new DailyCharacterWin() },
				{ MissionType.DealDamage, new DailyDealDamage() },
				{ MissionType.DifferentCharactersWin, new DailyDifferentCharactersWin() },
				{ MissionType.Fatality, new DailyFatality() },
				{ MissionType.GoldCollector, new DailyGoldCollector() },
				{ MissionType.Headshot, new DailyHeadshot() },
				{ MissionType.TryHard, new DailyTryHard() },
				{ MissionType.Win, new DailyWin() }
			};
		}
		Map[Type].TotalNumber = TotalNumber;
		Map[Type].RewardGoldNumber = RewardGoldNumber;

		return Map[Type];
	}

	public bool IsClaimed
	{
		get
		{
			// Keyed by type only, so every mission of one type shares one claimed flag.
			return CustomPlayerPrefs.GetBool("is_daily_mission_" + Type + "_claimed", false);
		}
		set
		{
			CustomPlayerPrefs.SetBool("is_daily_mission_" + Type + "_claimed", value);
		}
	}

	public void ResetClaim()
	{
		IsClaimed = false;
	}
}
