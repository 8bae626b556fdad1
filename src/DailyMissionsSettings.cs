/*
 * Picks the daily missions tier for the player's match count and remembers its index in
 * CustomPlayerPrefs, -1 meaning none.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class DailyMissionsSettings : ScriptableObject
{
	public List<DailyMissionsTier> Tiers;

	public int CurrentTier
	{
		get
		{
			return CustomPlayerPrefs.GetInt("daily_missions_current_tier", -1);
		}
		set
		{
			CustomPlayerPrefs.SetInt("daily_missions_current_tier", value);
		}
	}

	public void ClearCurrentTier()
	{
		CurrentTier = -1;
	}

	public DailyMissionsTier GetActualTier()
	{
		// A stored index is reused while valid; otherwise the first tier with MinGameEnds <=
		// matches <= MaxGameEnds wins, MaxGameEnds 0 meaning no upper limit, else null.
		if (CurrentTier >= Tiers.Count || CurrentTier == -1)
		{
			for (int i = 0; i < Tiers.Count; i++)
			{
				var tier = Tiers[i];
				if (StatisticsManager.Instance.MatchesCount >= tier.MinGameEnds &&
				    (StatisticsManager.Instance.MatchesCount <= tier.MaxGameEnds || tier.MaxGameEnds == 0))
				{
					CurrentTier = i;
					return tier;
				}
			}
		}
		else
		{
			return Tiers[CurrentTier];
		}

		return null;
	}

	public void Init()
	{
		GetActualTier().Init();
	}
}
