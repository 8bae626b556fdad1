/*
 * View for a gold gift that shows the amount as "+N"; the cast throws if it is given any other
 * gift data.
 */
using UnityEngine;
using UnityEngine.UI;


public class GoldGift : AbstractGift
{
    public GoldGiftData GoldData;
    public Text Text;

    public override void Prepare(AbstractGiftData data)
    {
        GoldData = (GoldGiftData) data;
        Text.text = "+" + GoldData.GoldNumber;
    }
}
