/*
 * Inspector-created asset holding the tuning for one ducks setup, linked to a level by LevelName.
 * It covers start time and speed with a speed increase, loop and pause lengths, and per-loop enemy
 * counts, delays and bonuses stored as Vector2 pairs. It also holds the reload time, a prefab cap,
 * and the enemy, bonus and weapon lists it uses.
 */
using SubjectNerd.Utilities;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu] 
public class DucksConfiguration : ScriptableObject 
{
    public bool Enabled = true;
    public string Name;
    public string LevelName;

    public float StartTime = 60;
    public float StartSpeed = 1;
    public float SpeedIncrease = 0.1f;

    public float LoopTime = 15;
    public float LoopPauseTime = 2;
    public Vector2 MinMaxHeight;

    public Vector2 LoopEnemiesCount;
    public Vector2 LoopEnemiesDelay;
    public float ReloadTime = 1;

    public int MaxPrefabs = 10;

	public Vector2 BonusesPerLoop;
	public float BonusSecondsForAd = 30;

    public List<DuckEnemyConfiguration> Enemies;
    public List<DuckEnemyConfiguration> Bonuses;

    public List<WeaponData> Weapons;
}
