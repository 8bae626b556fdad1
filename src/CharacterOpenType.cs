/// <summary>
/// How a locked character can be opened. The remote config sends it as a number, so the order is
/// fixed.
/// </summary>
public enum CharacterOpenType
{
    Gold,
    AdWatches,
    FBInvites,
    FBShare,
    ChestOnly,
    DailyOnly,
    MoneyOnly,
    Subscription,
    GoldCurrency
}
