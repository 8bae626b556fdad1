/*
 * Mission of type TryHard whose progress is the try-hard count from PlayerRewardManager, against
 * TotalNumber.
 */
using UnityEngine;

public class DailyTryHard : DailyMission
{
	public DailyTryHard()
	{
		Type = MissionType.TryHard;
	}
	public override string GetDescriptions()
	{
		return string.Format("Try Hard {0} times", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetTryhardNumber(true);
	}
}
