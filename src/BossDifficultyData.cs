/*
 * Serializable difficulty tier holding the games needed to summon the boss, boss health and a size
 * factor.
 */
using System;

[Serializable]
public class BossDifficultyData
{
    public int GamesForSummonBoss;
    public int Health;
    public float SizeFactor;
}
