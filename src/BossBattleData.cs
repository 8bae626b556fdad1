/*
 * Serializable boss battle config holding priority boss entries, difficulty tiers and per-game
 * match settings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BossBattleData
{
    public List<CharactersPriorityData> CharactersPriorityData;
    public List<BossDifficultyData> BossDifficultySettings;
    public List<BattleMatch> MatchesSettings;
}
