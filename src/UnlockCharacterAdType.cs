/// <summary>
/// Purpose of a rewarded ad on the character screen; buttons pass it as a number.
/// </summary>
public enum UnlockCharacterAdType
{
    CountableAd = 0,
    TryCharacterAd = 1,
    TryChestAd = 2
}
