/// <summary>
/// Kind of reward item. The remote config sends it as a number, so the order is fixed.
/// </summary>
public enum ItemType
{
    Gold,
    Character,
    Chest
}
