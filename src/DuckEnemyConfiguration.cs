/*
 * Inspector-created asset for one duck enemy or bonus: on/off flag, name, prefab, gold and time
 * values, speed, spawn height, spawn probability and hit effect.
 */
using UnityEngine;

[CreateAssetMenu] 
public class DuckEnemyConfiguration : ScriptableObject 
{
    public bool Enabled;

    public string Name;
    public GameObject Prefab;

    public int Gold;
    public int Time;

    public Vector2 Speed;
    public Vector2 SpawnHeight;
    public float Probability = 1f;

    public GameObject HitEffect;
}
