/*
 * Mission of type DealDamage whose progress is damage dealt from PlayerRewardManager, against
 * TotalNumber.
 */
using UnityEngine;

public class DailyDealDamage : DailyMission
{
	public DailyDealDamage()
	{
		Type = MissionType.DealDamage;
	}
	public override string GetDescriptions()
	{
		return string.Format("Deal {0} damage", TotalNumber).Localized();
	}

	public override int GetNumber()
	{
		return Singleton<PlayerRewardManager>.Instance.GetDealDamage(true);
	}
}
