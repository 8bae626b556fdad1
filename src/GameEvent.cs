/*
 * Serializable description of a game event: name, type, display prefab and achievement entries.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class GameEvent
{
    public string Name;
    public GameEventType Type;
    public GameObject Prefab;
    public List<AchieveEventData> AchieveEventDatas;
}
