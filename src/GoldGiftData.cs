/*
 * Gift asset that adds GoldNumber gold to the player. ApplyData can overwrite the amount from a
 * SuperGiftItem.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GoldGiftData", menuName = "Super Gift/Gold Gift Data")]
public class GoldGiftData : AbstractGiftData
{
    public int GoldNumber;

    public override void Apply()
    {
        Player.Instance.AddGold(GoldNumber, true);
    }

    public override string Type()
    {
        // Used as the gift type in super-gift analytics events.
        return "Gold";
    }

    public override string Description()
    {
        return GoldNumber.ToString();
    }

    public override void ApplyData(SuperGiftItem Item)
    {
        GoldNumber = Item.GoldNumber;
    }
}
