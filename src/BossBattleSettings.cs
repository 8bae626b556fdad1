/*
 * Chooses boss opponents and their difficulty from config and stored statistics. On load it builds
 * an ordered list of priority bosses: configured entries not yet completed whose conditions all
 * pass, resolved to game characters. GetBossCharacter hands these out in order, indexed by the
 * defeated count, and picks a random game character once they run out. Either way it stores the
 * chosen index, the difficulty tier and a cleared defeated flag in BossBattleStatisticsManager.
 * GetMatchConfig picks match settings by the number of boss games played.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Configs/BossBattleSettings", fileName = "BossBattleSettings")]
public class BossBattleSettings: ScriptableObject
{
    public BossBattleData bossBattleData;

    [SerializeField]
    private List<string> completedBosses;
    [SerializeField]
    private List<CharacterData> _priorityCharacters;

    /// <summary>
    /// LoadCompletedBosses must run before PreparePriorityCharacters, because parsing reads
    /// CompletedBosses.
    /// </summary>
    public void OnBossBattleSettingsLoaded()
    {
        BossBattleStatisticsManager.LoadCompletedBosses();
        completedBosses = BossBattleStatisticsManager.CompletedBosses;
        PreparePriorityCharacters();

        // While any priority boss is still pending, the defeated count restarts at 0 and the boss
        // index is set to -1. The next menu start then requests a new boss, beginning with the
        // first priority character.
        if (_priorityCharacters.Count > 0)
        {
            BossBattleStatisticsManager.DefeatedBossesCount = 0;
            BossBattleStatisticsManager.CurrentBossCharacterID = -1;
        }
    }

    public BossDifficultyData GetBossDifficultyData()
    {
        // Indexes with the tier that SetBossBattleDifficultyID stored when the current boss was
        // picked.
        return bossBattleData.BossDifficultySettings[BossBattleStatisticsManager.CurrentBossDifficultyID];
    }

    public BattleMatch GetMatchConfig()
    {
        var matches = bossBattleData.MatchesSettings;

        if (matches.Count == 0)
        {
            return new BattleMatch();
        }

        // With 3 match entries, game count 1 uses index 1, and game count 5 reuses the last entry,
        // index 2.
        return matches[matches.Count > BossBattleStatisticsManager.GamesWithBossesCount ? 
                       BossBattleStatisticsManager.GamesWithBossesCount : (matches.Count - 1)];
    }

    public CharacterData GetBossCharacter()
    {
        // Clearing the flag and storing the tier happen before the pick, so both apply to
        // whichever boss is returned.
        BossBattleStatisticsManager.IsBossDefeated = false;
        SetBossBattleDifficultyID();
        var priorityCharactersCount = _priorityCharacters.Count;

        if (priorityCharactersCount > 0 && BossBattleStatisticsManager.DefeatedBossesCount < priorityCharactersCount)
        {
            return GetPriorityCharacter();
        }

        return GetRandomCharacter();
    }

    private void SetBossBattleDifficultyID()
    {
        var winsCount = Singleton<StatisticsManager>.Instance.WinsCount;
        // One tier per 15 total wins, capped at the last tier. For example, 40 wins gives 40/15 =
        // 2, which becomes 1 if only 2 tiers exist.
        BossBattleStatisticsManager.CurrentBossDifficultyID = Mathf.Clamp((winsCount / 15), 0, bossBattleData.BossDifficultySettings.Count - 1);
    }

    private CharacterData GetPriorityCharacter()
    {
        // The defeated count works as the position in the ordered priority list.
        var bossCharacter = _priorityCharacters[BossBattleStatisticsManager.DefeatedBossesCount];
        // Stores the boss as its index in the game character list, which is the form the menu
        // controller reads back.
        BossBattleStatisticsManager.CurrentBossCharacterID = Singleton<GameManager>.Instance.Config.GameSettings.Characters.FindIndex(character => character.Name == bossCharacter.Name);

        return bossCharacter;
    }

    private CharacterData GetRandomCharacter()
    {
        var characters = Singleton<GameManager>.Instance.Config.GameSettings.Characters;
        // The integer Random.Range excludes its maximum, so every character index is possible.
        var currentBossCharacterID = UnityEngine.Random.Range(0, characters.Count);
        var bossCharacter = characters[currentBossCharacterID];

        BossBattleStatisticsManager.CurrentBossCharacterID = currentBossCharacterID;

        return bossCharacter;
    }

    private void PreparePriorityCharacters()
    {
        _priorityCharacters = new List<CharacterData>();
        // Parsing comes before pruning. Parsing skips completed names, and pruning then drops
        // completed names that no longer appear in the config.
        ParseCharacterPriorityData();
        HandleCompletedBosses();
    }

    private void ParseCharacterPriorityData()
    {
        var gameCharacters = Singleton<GameManager>.Instance.Config.GameSettings.Characters;
        CharactersPriorityData characterPriorityData = null;

        for (int i = 0; i < bossBattleData.CharactersPriorityData.Count; i++)
        {
            characterPriorityData = bossBattleData.CharactersPriorityData[i];

            // Bosses that were already completed are not offered again as priority bosses.
            if (BossBattleStatisticsManager.CompletedBosses.Contains(characterPriorityData.CharacterName))
            {
                continue;
            }

            if (ValidateConditions(characterPriorityData.Conditions))
            {
                TryToAddCharacterInPriorityCharactersList(gameCharacters, characterPriorityData.CharacterName);
            }
        }
    }

    private bool ValidateConditions(List<Condition> conditions)
    {
        for (int i = 0; i < conditions.Count; i++)
        {
            if (!conditions[i].Validate())
            {
                return false;
            }
        }

        return true;
    }

    private void TryToAddCharacterInPriorityCharactersList(List<CharacterData> characters, string characterName)
    {
        for (int i = 0; i < characters.Count; i++)
        {
            // Only the first game character with a matching name is added.
            if (characters[i].Name == characterName)
            {
                _priorityCharacters.Add(characters[i]);
                break;
            }
        }
    }

    private void HandleCompletedBosses()
    {
        var completedBosses = BossBattleStatisticsManager.CompletedBosses;

        for (int i = 0; i < completedBosses.Count; i++)
        {
            var bossData = bossBattleData.CharactersPriorityData.Find(item => item.CharacterName == completedBosses[i]);

            if (bossData == null)
            {
                // This removes from the shared CompletedBosses list in place. Decrementing i
                // re-checks the element that shifted into this slot.
                completedBosses.RemoveAt(i);
                i--;
            }
        }

        BossBattleStatisticsManager.CompletedBosses = completedBosses;
    }
}
