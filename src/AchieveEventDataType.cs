/// <summary>
/// What an achievement announcement grants.
/// </summary>
public enum AchieveEventDataType
{
    Gold
}
