/*
 * Holds the priority character entries set in the asset. OnConfigLoaded resolves the entries whose
 * conditions all pass into game CharacterData, keeping list order. Selection returns one of them
 * at random. Battle requests hand them out one at a time, in order, using a counter stored in
 * CustomPlayerPrefs, so each is returned once until the counter is reset. Both getters need
 * OnConfigLoaded to have run, because that is where the list is built.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(menuName = "Configs/BattlePriorityCharactersConfig", fileName = "BattlePriorityCharactersConfig")]
public class BattlePriorityCharactersConfig: ScriptableObject
{
    public List<CharactersPriorityData> PriorityCharacters;

    /// <summary>
    /// Resolved characters, rebuilt from PriorityCharacters on every config load.
    /// </summary>
    private List<CharacterData> _priorityCharacters;

    public int PriorityCharactersShowed
    {
        get => CustomPlayerPrefs.GetInt("priority_characters_showed");
        set => CustomPlayerPrefs.SetInt("priority_characters_showed", value);
    }

    public CharacterData GetCharacterForSelection()
    {
        if (_priorityCharacters.Count == 0)
        {
            return null;
        }

        return _priorityCharacters[Random.Range(0, _priorityCharacters.Count)];
    }

    public CharacterData GetCharacterForBattle()
    {
        // With 3 resolved characters and a counter of 1, the call raises the counter to 2 and
        // returns index 1. Once the counter reaches 3, every later call returns null.
        if (_priorityCharacters.Count == 0 || PriorityCharactersShowed >= _priorityCharacters.Count)
        {
            return null;
        }

        PriorityCharactersShowed++;
        return _priorityCharacters[PriorityCharactersShowed - 1];
    }

    public void OnConfigLoaded()
    {
        ParsePriorityCharactersData();
    }

    private void ParsePriorityCharactersData()
    {
        var gameCharacters = Singleton<GameManager>.Instance.Config.GameSettings.Characters;
        _priorityCharacters = new List<CharacterData>();

        for (int i = 0; i < PriorityCharacters.Count; i++)
        {
            if (ValidateConditions(PriorityCharacters[i].Conditions))
            {
                TryToAddCharacter(gameCharacters, PriorityCharacters[i].CharacterName);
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

    /// <summary>
    /// The loop has no break, so every game character whose name matches is added.
    /// </summary>
    private void TryToAddCharacter(List<CharacterData> gameCharacters, string characterName)
    {
        for (int i = 0; i < gameCharacters.Count; i++)
        {
            if (gameCharacters[i].Name == characterName)
            {
                _priorityCharacters.Add(gameCharacters[i]);
            }
        }
    }
}
