/*
 * Picks and stores a day's missions for one tier, then answers progress and claim questions about
 * them. GenerateMissionsPack shuffles a copy of Missions and takes a slice. DailyMissionsStack
 * saves the chosen mission types in CustomPlayerPrefs as one comma-joined string, and creates it
 * on first read. DailyMissions turns that string into a cached list. ResetTier clears both the
 * saved string and the cache, so the next read rolls a new pack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class DailyMissionsTier
{
    public int MinGameEnds;

    [UnityEngine.Header("If zero then infinity")]
    public int MaxGameEnds;

    public List<DailyMission> Missions;

    /// <summary>
    /// Pack size; GetRange needs Missions to hold at least this many entries.
    /// </summary>
    public int NumberMissionsInPack = 5;
    public int GoldRewards = 8900;

    /// <summary>
    /// Cache filled lazily by DailyMissions; an empty list means "rebuild on next read".
    /// </summary>
    protected List<DailyMission> _dailyMissions = new List<DailyMission>();

    public List<DailyMission> GenerateMissionsPack()
    {
        var list = new List<DailyMission>(Missions.ToArray());
        list.Shuffle();

        // Example: with 8 missions and the GameManager flag off, the shuffled copy is cut to its
        // first 5; with the flag on, all 8 are kept.
        var amount = Singleton<GameManager>.Instance.IsGenerateAllDailyMissionsPack
            ? Missions.Count
            : NumberMissionsInPack; 
        return list.GetRange(0, amount);
    }

    public bool IsClaimed
    {
        // The key is fixed, so every tier instance reads and writes this same flag.
        get { return CustomPlayerPrefs.GetBool("is_daily_missions_claimed"); }
        set { CustomPlayerPrefs.SetBool("is_daily_missions_claimed", value); }
    }

    protected string DailyMissionsStack
    {
        get
        {
            var str = CustomPlayerPrefs.GetString("daily_missions_stack", string.Empty);
            // An empty stored value means no pack has been chosen yet, so one is generated and
            // saved before it is read back.
            if (str.Length == 0)
            {
                var list = this.GenerateMissionsPack();

                var missions = new List<string>();
                list.ForEach((daily) => { missions.Add(daily.Type.ToString()); });

                CustomPlayerPrefs.SetString("daily_missions_stack", string.Join(",", missions.ToArray()));
            }
            return CustomPlayerPrefs.GetString("daily_missions_stack", string.Empty);
        }
    }

    public List<DailyMission> DailyMissions
    {
        get
        {
            if (_dailyMissions.Count == 0)
            {
                var stack = this.DailyMissionsStack;
                var missions = new List<string>(stack.Split(','));

                // Matching is by Type name, so the result follows Missions order, not stack order.
                // Every mission whose type is listed is included, duplicates too.
                Missions.ForEach((mission) =>
                {
                    if (missions.Contains(mission.Type.ToString()))
                    {
                        _dailyMissions.Add(mission.Fabric());
                    }
                });
            }

            return _dailyMissions;
        }
    }

    public bool IsClaimedAllMissions()
    {
        // On an empty list this compares 0 with 0 and returns true.
        return DailyMissions.Count(mission => mission.Fabric().IsClaimed) == DailyMissions.Count;
    }

    public bool IsHasCompletedButNotClaimed()
    {
        foreach (var mission in this.DailyMissions)
        {
            if (mission.IsCompleted() && mission.IsClaimed == false)
            {
                return true;
            }
        }

        // Also true when the whole tier is done but its own gold reward is still unclaimed.
        if (this.IsCompleted() && this.IsClaimed == false)
        {
            return true;
        }

        return false;
    }

    public bool IsCompleted()
    {
        return DailyMissions.Count(mission => mission.Fabric().IsCompleted()) == DailyMissions.Count;
    }

    public int GetProgress()
    {
        return DailyMissions.Count(mission => mission.Fabric().IsCompleted());
    }

    public void ResetTier()
    {
        IsClaimed = false;
        foreach (var mission in Missions)
        {
            mission.ResetClaim();
        }
        // An empty stack makes the next DailyMissionsStack read roll a new pack; clearing the
        // cache makes DailyMissions rebuild from it.
        CustomPlayerPrefs.SetString("daily_missions_stack", string.Empty);
        _dailyMissions.Clear();
    }

    public void Grab()
    {
        IsClaimed = true;
        Singleton<Player>.Instance.AddGold(GoldRewards, true);
    }

    public void Init()
    {
        _dailyMissions = new List<DailyMission>();
    }
}
