using UnityEngine;

/// <summary>
/// Progress is today's win count from PlayerRewardManager, and the target is TotalNumber.
/// </summary>
public class DailyWin : DailyMission
{
	public DailyWin()
	{
		Type = MissionType.Win;
	}

	public override string GetDescriptions()
	{
		return string.Format("Wins {0} times", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetWinsNumber(true);
	}
}
