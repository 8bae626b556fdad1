/*
 * Inspector list of levels with a name, an enabled flag and a prefab. Random picks consider only
 * enabled levels, while lookup by name returns the first match whether enabled or not.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelConfiguration
{
    public string Name;
    public bool Enabled;
    public GameObject Prefab;
}

[CreateAssetMenu] 
public class LevelsSettings : ScriptableObject 
{
    public List<LevelConfiguration> Levels;

    public LevelConfiguration GetRandomLevel()
    {
        List<LevelConfiguration> levels = new List<LevelConfiguration>();
        foreach (LevelConfiguration level in Levels)
        {
            if(level.Enabled) levels.Add(level);
        }

        // With no enabled level, Random.Range(0, 0) gives 0 and indexing the empty list throws
        // ArgumentOutOfRangeException.
        return levels[Random.Range(0, levels.Count)];
    }

    public LevelConfiguration GetLevel(string name)
    {
        foreach (LevelConfiguration level in Levels)
        {
            if (level.Name == name) return level;
        }

        return null;
    }
}
