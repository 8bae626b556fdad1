/*
 * View for a VIP character gift that shows the character's title, its icon and the duration in
 * hours.
 */
using UnityEngine;
using UnityEngine.UI;

public class VIPCharacterSuperGift : AbstractGift
{
    public Text Title;
    public Image Image;
    public Text TimeText;

    public override void Prepare(AbstractGiftData data)
    {
        var vipCharacterGiftData = (VIPCharacterGiftData) data;
        Title.text = vipCharacterGiftData.CharacterData.Title;
        Image.sprite = vipCharacterGiftData.CharacterData.Icon;
        // The {0} in the localized template is replaced by the hours, so 24 gives "24 h" with the
        // untranslated template.
        TimeText.text = "{0} h".Localized().Replace("{0}", vipCharacterGiftData.Hours.ToString());
    }
}
