/*
 * Holds a character name and a chest type, returned either as a dictionary keyed by spaced
 * lowercase labels or as a single line of text.
 */
using System.Collections.Generic;


public struct TryRollCharacterEventData
{
    public string CharacterName { get; set; }

    public string ChestType { get; set; }

    public Dictionary<string, object> AsDict()
    {
        // Null properties stay null in the dictionary; no defaults are filled in.
        return  new Dictionary<string, object>
        {
            {"character name", CharacterName},
            {"chest type", ChestType},
        };
    }

    public override string ToString()
    {            
        return string.Format(
            "Character Name: {0}, Chest Type: {1}",
            CharacterName, ChestType);
    }
}
