/*
 * Mission of type Headshot whose progress is the headshot count from PlayerRewardManager, against
 * TotalNumber.
 */
using UnityEngine;

public class DailyHeadshot : DailyMission
{
	public DailyHeadshot()
	{
		Type = MissionType.Headshot;
	}
	public override string GetDescriptions()
	{
		return string.Format("Hit {0} Headshot", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetHeadshotNumber(true);
	}
}
