/*
 * Serializable entry that names a character and lists conditions that must all pass for it to be
 * used.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CharactersPriorityData
{
    public string CharacterName;
    public List<Condition> Conditions;
}
