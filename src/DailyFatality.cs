/*
 * Mission of type Fatality whose progress is the fatality count from PlayerRewardManager, against
 * TotalNumber.
 */
using UnityEngine;

public class DailyFatality : DailyMission
{
	public DailyFatality()
	{
		Type = MissionType.Fatality;
	}

	public override string GetDescriptions()
	{
		return string.Format("Hit {0} Fatality", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetFatalityNumber(true);
	}
}
