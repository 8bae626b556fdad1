using UnityEngine;

/// <summary>
/// Counts wins as DailyChampionCharacter; the description shows that character's Title, and the
/// target is TotalNumber.
/// </summary>
public class DailyCharacterWin : DailyMission
{
	public DailyCharacterWin()
	{
		Type = MissionType.CharacterWin;
	}

	public override string GetDescriptions()
	{
		string character = GameManager.Instance.Config.GameSettings.GetCharacter(PlayerRewardManager.Instance.DailyChampionCharacter).Title;
		return string.Format("Win {0} times as {1}", TotalNumber, character).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetWinCharacterNumber(PlayerRewardManager.Instance.DailyChampionCharacter, true);
	}
}
