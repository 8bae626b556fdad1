/*
 * Mission of type GoldCollector whose progress is the gold collected count from
 * PlayerRewardManager, against TotalNumber.
 */
using UnityEngine;

public class DailyGoldCollector : DailyMission
{
	public DailyGoldCollector()
	{
		Type = MissionType.GoldCollector;
	}
	public override string GetDescriptions()
	{
		return string.Format("Collect {0} gold", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetGoldCollectorNumber(true);
	}
}
