/// <summary>
/// Kind of shop upgrade.
/// </summary>
public enum UpgradeType
{
    None
}
