/// <summary>
/// When a weapon's activation fires: on the player's tap in flight, or on impact.
/// </summary>
public enum WeaponActivationType
{
    Tap,
    Hit
}
