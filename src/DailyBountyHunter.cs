/*
 * Mission of type BountyHunter whose progress is the opened-chest count from PlayerRewardManager,
 * measured against TotalNumber.
 */
using UnityEngine;

public class DailyBountyHunter : DailyMission
{
	public DailyBountyHunter()
	{
		Type = MissionType.BountyHunter;
	}
	public override string GetDescriptions()
	{
		return string.Format("Open {0} chest", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetChestOpenedNumber(true);
	}
}
