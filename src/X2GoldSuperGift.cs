/*
 * View for a double-gold gift that shows its duration by filling the localized "{0} min" template
 * with Minutes.
 */
using UnityEngine;
using UnityEngine.UI;

public class X2GoldSuperGift : AbstractGift
{
    public X2GoldGiftData X2GoldGiftData;
    public Text TimeText;

    public override void Prepare(AbstractGiftData data)
    {
        X2GoldGiftData = (X2GoldGiftData) data;
        TimeText.text = "{0} min".Localized().Replace("{0}", X2GoldGiftData.Minutes.ToString());
    }
}
