/*
 * Keeps the player's achievement counters in CustomPlayerPrefs and shows reached rewards. Every
 * counter exists twice, under its name and under "daily_" plus its name. IncrementRewardVariable
 * bumps both, then queues the first ungrabbed reachable reward and fires OnPlayerRewardIncreased.
 * A coroutine started in Awake polls that queue every two seconds, places an announcer in a scene
 * container that fits the reward's show place, and grabs the reward. ResetDailyParameters zeroes
 * the daily copies once the stored rotation time has passed, and ResetStatistics zeroes the
 * all-time copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PlayerRewardManager : Singleton<PlayerRewardManager>
{
    public UnityEvent OnPlayerRewardIncreased = new UnityEvent();


    /// <summary>
    /// Queue of rewards waiting for an announcer; filled by HandleReachedRewards without duplicates
    /// and drained by ReachedRewardListener.
    /// </summary>
    public List<PlayerReward> ShowingRewards = new List<PlayerReward>();

    protected PlayerReward CurrentReachedReward;
    /// <summary>
    /// Counter names cleared by ResetDailyParameters (daily copies) and ResetStatistics (all-time
    /// copies); per-character win counters are not listed here.
    /// </summary>
    public List<string> names = new List<string>()
    {
        "wins_number",
        "headshot_number",
        "fatality_number",
        "bullseye_number",
        "shot_spree_number",
        "tryhard_number",
        "killed_ducks_number",
        "pvp_win_number",
        "chest_opened_number",
        "gold_collector_number",
        "win_different_characters_number",
        "deal_damage_number"
    };
    
    public void ResetRewardVariable(string name)
    {
        CustomPlayerPrefs.SetInt($"daily_{name}",0);
        CustomPlayerPrefs.SetInt($"{name}",0);
    }

    /// <summary>
    /// Each key gets a read-modify-write, and inc can be any amount, such as gold collected or
    /// damage dealt. With isSkipTutorial true, nothing is counted while the battle is a tutorial.
    /// </summary>
    public void IncrementRewardVariable(string name, int inc = 1, bool isSkipTutorial = true)
    {
        if (Singleton<BattleConfiguration>.Instance.IsTutorial && isSkipTutorial) return;
        CustomPlayerPrefs.SetInt($"daily_{name}",CustomPlayerPrefs.GetInt($"daily_{name}") + inc);
        CustomPlayerPrefs.SetInt($"{name}",CustomPlayerPrefs.GetInt($"{name}") + inc);
        // Runs before the event, so the queue is already updated when listeners are called.
        HandleReachedRewards();
        OnPlayerRewardIncreased.Invoke();
    }
    
    public int DailyMatchesCount
    {
        get
        {
            return CustomPlayerPrefs.GetInt("daily_matches_count", 0 );
        }
        set
        {
            CustomPlayerPrefs.SetInt("daily_matches_count", value );
        }
    }
    
    public void ResetDailyParameters(bool forced = false)
    {
        // DailyRotation defaults to today's midnight when never stored, so the first call on a
        // device always resets.
        if (DateTime.Now >= DailyRotation || forced)
        {
            Singleton<GameManager>.Instance.Config.DailyMissionsSettings.ClearCurrentTier();
            // The next reset is the coming midnight: a reset at 15:00 sets the rotation to 00:00
            // of the next day, whatever the hour.
            DailyRotation = DateTime.Today + new TimeSpan(24,0,0);
            foreach (var n in names)
            {
                CustomPlayerPrefs.SetInt($"daily_{n}", 0);
            }
            
            foreach (var characterData in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
            {
                // Per-character win counters have keys built from each character's name, so they
                // are cleared here by walking the configured characters.
                CustomPlayerPrefs.SetInt(GetRewardName($"win_character_number_{characterData.name}", true), 0);
            }
            // Clearing the champion makes the next read of DailyChampionCharacter store a fresh
            // suggestion.
            ResetDailyChampionCharacter();

            // Runs after ClearCurrentTier above, and the analytics call below reads the tier this
            // leaves current.
            Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier().ResetTier();
            //just for current analytics
            int trackingTier = Singleton<GameManager>.Instance.Config.DailyMissionsSettings.CurrentTier;
            Singleton<AnalyticsManager>.Instance.OnDailyMissionsStarted(trackingTier, Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier());

            DailyMatchesCount = 0;
            
        }
    }

    public DateTime DailyRotation
    {
        get
        {
            return CustomPlayerPrefs.GetDateTime("daily_rotation", DateTime.Today);;
        } 
        set
        {
            CustomPlayerPrefs.SetDateTime("daily_rotation", value);
        }
    }
    
    public void ResetDailyChampionCharacter()
    {
        DailyChampionCharacter = string.Empty;
    }

    /// <summary>
    /// Гарантирует, что чар один и тот же в течение суток
    /// </summary>
    public string DailyChampionCharacter {
        get
        {
            // The suggestion is computed on every read but stored only when nothing is saved, so
            // the value stays fixed until ResetDailyChampionCharacter empties it.
            string suggested_character = Singleton<GameManager>.Instance.Config.GameSettings.SuggestDailyChampionCharacter().Name;

            if (CustomPlayerPrefs.GetString("daily_campion_character", string.Empty).Length == 0)
            {
                CustomPlayerPrefs.SetString("daily_campion_character", suggested_character);
            }
            
            return CustomPlayerPrefs.GetString("daily_campion_character", suggested_character);
        } 
        set
        {
            CustomPlayerPrefs.SetString("daily_campion_character", value);
        }
    }

    public void ResetWins()
    {
        ResetRewardVariable("wins_number");
    }
    
    /// <summary>
    /// For example ("wins_number", true) gives "daily_wins_number", and false gives "wins_number".
    /// </summary>
    public string GetRewardName(string name, bool IsDaily = false)
    {
        return $"{(IsDaily?"daily_":String.Empty)}{name}";
    }

    public int GetWinsNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("wins_number", IsDaily), 0);
    }

    public void IncWinsNumber()
    {
        // Passes false for isSkipTutorial, so wins are counted even in a tutorial battle.
        IncrementRewardVariable("wins_number", 1, false);
    }

    public void IncHeadshotNumber()
    {
        IncrementRewardVariable("headshot_number");
    }

    public int GetHeadshotNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("headshot_number", IsDaily), 0);
    }

    public void IncFatalityNumber()
    {
        IncrementRewardVariable("fatality_number");
    }

    public int GetFatalityNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("fatality_number", IsDaily), 0);
    }

    public void IncBullseyeNumber()
    {
        IncrementRewardVariable("bullseye_number");
    }

    public int GetBullseyeNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("bullseye_number", IsDaily), 0);
    }

    public void IncShotSpreeNumber()
    {
        IncrementRewardVariable("shot_spree_number");
    }

    public int GetShotSpreeNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("shot_spree_number", IsDaily), 0);
    }

    public void IncTryhardNumber()
    {
        IncrementRewardVariable("tryhard_number");
    }

    public int GetTryhardNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("tryhard_number", IsDaily), 0);
    }

    public void IncKilledDucksNumber()
    {
        IncrementRewardVariable("killed_ducks_number");
    }

    public int GetKilledDucksNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("killed_ducks_number", IsDaily), 0);
    }

    public void IncPVPWinNumber()
    {
        IncrementRewardVariable("pvp_win_number");
    }

    public int GetPVPWinNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("pvp_win_number", IsDaily), 0);
    }

    public void IncChestOpenedNumber()
    {
        IncrementRewardVariable("chest_opened_number");
    }

    public int GetChestOpenedNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("chest_opened_number", IsDaily), 0);
    }

    public void AddGold(int number)
    {
        IncrementRewardVariable("gold_collector_number", number);
    }

    public int GetGoldCollectorNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("gold_collector_number", IsDaily), 0);
    }

    public int GetWinDifferentCharacterNumber(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("win_different_characters_number", IsDaily), 0);
    }

    public void IncWinDifferentCharactersNumber()
    {
        IncrementRewardVariable("win_different_characters_number");
    }

    public int GetWinCharacterNumber(string name, bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName($"win_character_number_{name}", IsDaily), 0);
    }

    public void IncWinCharacterNumber(string name)
    {
        // The daily count is checked before it is incremented, so only the first win with a
        // character each day counts as a new different character. The all-time
        // different-characters counter therefore grows once per character per day.
        if (GetWinCharacterNumber(name, true) == 0)
            IncWinDifferentCharactersNumber();
        IncrementRewardVariable($"win_character_number_{name}");
    }

    public int GetDealDamage(bool IsDaily = false)
    {
        return CustomPlayerPrefs.GetInt(GetRewardName("deal_damage_number", IsDaily), 0);
    }

    public void IncDealDamageNumber(int number)
    {
        IncrementRewardVariable("deal_damage_number", number);
    }

    private void Awake()
    {
        // The listener runs for the life of this component and stops when the game object is
        // deactivated or destroyed.
        StartCoroutine(ReachedRewardListener());
    }

    public void HandleReachedRewards()
    {
        // Adds at most one reward per call. If the first ungrabbed reachable reward is already
        // queued, nothing is added, even when later ones are reachable.
        PlayerReward tryGetNotGrabbedReward = GetNextNotGrabbedReward();
        if (tryGetNotGrabbedReward != null && !ShowingRewards.Contains(tryGetNotGrabbedReward))
        {
            ShowingRewards.Add(tryGetNotGrabbedReward);
        }
    }

    public IEnumerator ReachedRewardListener()
    {
        while (true)
        {
            if (ShowingRewards.Count > 0)
            {
                for (int i = 0; i < ShowingRewards.Count; i++)
                {
                    PlayerReward playerReward = ShowingRewards[i];

                    bool isFindShower = false;
                    // Containers are searched again for every reward, so a reward can be shown as
                    // soon as a matching container is loaded.
                    var showers = FindObjectsOfType<AchivementAnnouncersContainer>();
                    if (showers.Length > 0)
                    {
                        foreach (var container in showers)
                        {
                            if (container != null)
                            {
                                // A reward set to AnyWhere takes the first non-null container; the
                                // break stops after one announcer.
                                if (container.PlaceForShowing == playerReward.PlaceForShowing ||
                                    playerReward.PlaceForShowing == PlayerReward.ShowPlace.AnyWhere)
                                {
                                    CurrentReachedReward = playerReward;
                                    GameObject announcer = Instantiate(Singleton<GameManager>.Instance.Config.PlayerRewards.AnnouncerPrefab, container.transform);
                                    announcer.GetComponent<GotAchivementAnnouncer>().Reward = playerReward;
                                    isFindShower = true;
                                    // The reward is grabbed as soon as its announcer is created.
                                    CurrentReachedReward.Grab();
                                    break;
                                }
                            }
                        }
                    }

                    // A reward with no matching container stays queued and is tried again after
                    // the two-second wait below.
                    if (isFindShower)
                    {
                        // The next pass starts again at the first reward still queued.
                        i = -1;
                        ShowingRewards.Remove(playerReward);
                        // Waiting after each shown reward spaces announcers two seconds apart.
                        yield return new WaitForSeconds(2);
                    }
                }
            }

            yield return new WaitForSeconds(2);
        }
    }
    
    public PlayerReward GetNextNotGrabbedReward()
    {
        PlayerReward tryFindPlayerReward = null;
        PlayerRewardForeach(reward =>
        {
            // The null check keeps the first match in list order; later rewards are still visited,
            // but IsReachable is not called for them once one is found.
            if (!reward.IsGrabbed && tryFindPlayerReward == null && reward.IsReachable())
            {
                tryFindPlayerReward = reward;
            }

        });
        return tryFindPlayerReward;
    }

    public void PlayerRewardForeach(Action<PlayerReward> action)
    {
        foreach (var playerReward in Singleton<GameManager>.Instance.PlayerRewards.List)
        {
            action(playerReward);
        }
    }

    public void ResetStatistics()
    {
        foreach (var n in names)
        {
            CustomPlayerPrefs.SetInt($"{n}", 0);
        }

        // Not forced, so the daily copies are zeroed only if the rotation time has passed.
        ResetDailyParameters();

        PlayerRewardForeach(reward =>
        {
            reward.IsGrabbed = false;
        });
        // With every reward ungrabbed again, this queues the first one still reachable.
        HandleReachedRewards();
    }
}
