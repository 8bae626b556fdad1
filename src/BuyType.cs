/// <summary>
/// What a purchase is paid with.
/// </summary>
public enum BuyType
{
    Money,
    Gold
}
