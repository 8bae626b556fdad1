/*
 * Serializable holder of the game's settings objects for levels, chests and daily, shop, game,
 * matches, rewards, localization, missions, boss battles and priority characters, reached through
 * GameManager.Instance.Config.
 */
using System;
using UnityEngine;

[Serializable]
public class GameConfiguration
{
    public LevelsSettings Levels;

    public ChestAndDailySettings ChestAndDaily;

    public ShopSettings Shop;
    public GameSettings GameSettings;
    
    public BattleMatchesSettings BattleMatchesSettings;
    
    public PlayerRewards PlayerRewards;

    public I18NSettings I18NSettings;

    public DailyMissionsSettings DailyMissionsSettings;

    public BossBattleSettings BossBattleSettings;

    public BattlePriorityCharactersConfig BattlePriorityCharactersConfig;
}
