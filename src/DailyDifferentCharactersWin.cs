/*
 * Mission of type DifferentCharactersWin whose progress is the count of wins on different
 * characters from PlayerRewardManager, measured against TotalNumber.
 */
using UnityEngine;

public class DailyDifferentCharactersWin : DailyMission
{
	public DailyDifferentCharactersWin()
	{
		Type = MissionType.DifferentCharactersWin;
	}

	public override string GetDescriptions()
	{
		return string.Format("Win {0} times on Different Champions", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetWinDifferentCharacterNumber(true);
	}
}
