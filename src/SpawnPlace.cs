using System;
using UnityEngine;

/// <summary>
/// A stretch of ground where a player may stand, from Start to End.
/// </summary>
[Serializable]
public class SpawnPlace
{
    public Vector3 Start;
    public Vector3 End;
}
