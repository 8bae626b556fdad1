/// <summary>
/// Kind of game event announced in battle.
/// </summary>
public enum GameEventType
{
    Fatality
}
