/*
 * Serializable holder for a list of priority character entries. It has no logic.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BattlePriorityCharactersData
{
    public List<CharactersPriorityData> PriorityCharacters;
}
