/*
 * Mission of type Bullseye whose progress is the bullseye count from PlayerRewardManager, measured
 * against TotalNumber.
 */
using UnityEngine;

public class DailyBullseye : DailyMission
{
	public DailyBullseye()
	{
		Type = MissionType.Bullseye;
	}

	public override string GetDescriptions()
	{
		return string.Format("Hit {0} bullseye\n(first attack in match)", TotalNumber).Localized();
	}
	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetBullseyeNumber(true);
	}
}
