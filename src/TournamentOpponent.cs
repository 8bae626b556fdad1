/*
 * Per-opponent tournament data: a character, health defaulting to 100 and difficulty defaulting to
 * 0.2.
 */
using System;
using UnityEngine;

[Serializable]
public class TournamentOpponent
{
    public CharacterData Character;

    public int Health = 100;
    public float Difficulty = 0.2f;
}
