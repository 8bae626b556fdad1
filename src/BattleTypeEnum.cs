/// <summary>
/// Game mode of a match; Battle is the default.
/// </summary>
public enum BattleTypeEnum
{
    Battle,
    Tutorial,
    Tournament,
    OnlinePVP,
    Ducks,
    Boxes,
    BossBattle
}
