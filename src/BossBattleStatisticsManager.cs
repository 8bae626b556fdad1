/*
 * Static store of boss battle progress. Counters, the current boss index, the difficulty tier and
 * the defeated flag are each read and written through CustomPlayerPrefs keys on every access.
 * Completed boss names work differently. They live in a static list that is loaded from a JSON
 * string and written back only by AddCompletedBoss or ResetStatistics. Assigning CompletedBosses
 * replaces the list in memory but does not store it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossBattleStatisticsManager
{
    /// <summary>
    /// Stays null until LoadCompletedBosses, AddCompletedBoss or ResetStatistics runs.
    /// </summary>
    private static List<string> _completedBosses;

    public static int GamesWithBossesCount
    {
        get => CustomPlayerPrefs.GetInt("boss_games_count");
        set => CustomPlayerPrefs.SetInt("boss_games_count", value);
    }
    
    public static int DefeatedBossesCount
    {
        get => CustomPlayerPrefs.GetInt("defeated_bosses_count");
        set => CustomPlayerPrefs.SetInt("defeated_bosses_count", value);
    }
    
    public static int WinsCountForBossBattle
    {
        get => CustomPlayerPrefs.GetInt("wins_for_boss");
        set => CustomPlayerPrefs.SetInt("wins_for_boss", value);
    }
    
    public static int OldWinsCountForBossBattle
    {
        get => CustomPlayerPrefs.GetInt("old_wins_for_boss");
        set => CustomPlayerPrefs.SetInt("old_wins_for_boss", value);
    }
    
    public static int CurrentBossCharacterID
    {
        get => CustomPlayerPrefs.GetInt("current_boss_id", -1);
        set => CustomPlayerPrefs.SetInt("current_boss_id", value);
    }

    public static int CurrentBossDifficultyID
    {
        get => CustomPlayerPrefs.GetInt("current_boss_difficulty_id");
        set => CustomPlayerPrefs.SetInt("current_boss_difficulty_id", value);
    }
    
    public static bool IsBossDefeated
    {
        get => CustomPlayerPrefs.GetBool("is_boss_defeated");
        set => CustomPlayerPrefs.SetBool("is_boss_defeated", value);
    }

    public static List<string> CompletedBosses
    {
        get => _completedBosses;
        set => _completedBosses = value;
    }

    /// <summary>
    /// An empty or missing string gives an empty list. Otherwise the JSON wrapper object is parsed.
    /// </summary>
    public static void LoadCompletedBosses()
    {
        var completedBossesData = CustomPlayerPrefs.GetString("completed_bosses");

        _completedBosses = string.IsNullOrEmpty(completedBossesData) ? new List<string>()
                                                                     : JsonUtility.FromJson<CompletedBossesData>(completedBossesData).completedBosses;
    }

    /// <summary>
    /// Creates the list if needed, appends the name, then rewrites the whole list as one JSON
    /// string. Names are not checked for duplicates.
    /// </summary>
    public static void AddCompletedBoss(string bossName)
    {
        if (_completedBosses == null)
        {
            _completedBosses = new List<string>();
        }
        _completedBosses.Add(bossName);

        var data = new CompletedBossesData
        {
            completedBosses = _completedBosses
        };
        var json = JsonUtility.ToJson(data);
        CustomPlayerPrefs.SetString("completed_bosses", json);
    }

    public static void ResetStatistics()
    {
        GamesWithBossesCount = 0;
        DefeatedBossesCount = 0;
        WinsCountForBossBattle = 0;
        OldWinsCountForBossBattle = 0;
        CurrentBossCharacterID = -1;
        CurrentBossDifficultyID = 0;
        IsBossDefeated = false;
        _completedBosses = new List<string>();
        // The empty string makes the next LoadCompletedBosses return an empty list.
        CustomPlayerPrefs.SetString("completed_bosses", string.Empty);
    }
}
