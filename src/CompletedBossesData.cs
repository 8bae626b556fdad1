/*
 * Serializable wrapper that gives JsonUtility the object root it needs to store the completed boss
 * names.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CompletedBossesData
{
    public List<string> completedBosses;
}
