/*
 * Holds a character name and how it was opened, returned either as a dictionary keyed by spaced
 * lowercase labels or as a single line of text.
 */
using System.Collections.Generic;


public struct TryCharacterEventData
{
    public string CharacterName { get; set; }

    public CharacterOpenType CharacterOpenType { get; set; }

    public Dictionary<string, object> AsDict()
    {
        // The enum is boxed into the dictionary as its value, not converted to a string.
        return  new Dictionary<string, object>
        {
            {"character name", CharacterName},
            {"character open type", CharacterOpenType},
        };
    }

    public override string ToString()
    {            
        return string.Format(
            "Character Name: {0}, Character Open Type: {1}",
            CharacterName, CharacterOpenType);
    }
}
