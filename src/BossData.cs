/*
 * Plain holder for the boss shown in the menu: its name, portrait and defeated flag.
 */
using UnityEngine;

public class BossData
{
    public string BossName { get; set; }
    public Sprite BossIcon { get; set; }
    public bool IsDefeated { get; set; }
}
