/*
 * Gift asset that calls Player.TryDobleGold for a span of Minutes minutes. It is offered only
 * while double gold is not already active.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "X2GoldGiftData", menuName = "Super Gift/X2 Gold Gift Data")]
public class X2GoldGiftData : AbstractGiftData
{
    public int Minutes = 60;

    public override void Apply()
    {
        Player.Instance.TryDobleGold(new TimeSpan(0, Minutes, 0));
    }

    public override string Type()
    {
        return "X2Gold";
    }

    public override string Description()
    {
        return "X2 Gold";
    }

    public override bool IsActual()
    {
        // Returning false here also makes SuperGiftPopup.IsActual false, which hides the whole
        // super gift offer.
        return !Player.Instance.DoubleGold;
    }

    public override void ApplyData(SuperGiftItem Item)
    {
        Minutes = Item.Minutes;
    }
}
