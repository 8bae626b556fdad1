/*
 * Gift asset that unlocks the GameManager's current super-gift character for Hours hours. The
 * character is read live on each use and is not stored in the asset.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "VIPCharacterGiftData", menuName = "Super Gift/VIP Character Gift Data")]
public class VIPCharacterGiftData : AbstractGiftData
{
    public CharacterData CharacterData
    {
        get
        {
            return GameManager.Instance.SuperGiftCharacter;
        }
    }

    public int Hours = 24;

    public override void Apply()
    {
        GameManager.Instance.SuperGiftCharacter.OpenBySuperGift(new TimeSpan(Hours, 0, 0));
    }

    public override string Type()
    {
        return "VIPCharacter";
    }

    public override string Description()
    {
        return GameManager.Instance.SuperGiftCharacter.Name;
    }

    /// <summary>
    /// Offered only when a character is suggested for the super gift and the player has no diamond
    /// membership.
    /// </summary>
    public override bool IsActual()
    {
        return GameManager.Instance.Config.GameSettings.HasSuggestCharacterForSuperGift()
            && !StatisticsManager.Instance.IsDiamondMembershipSubscribed;
    }

    /// <summary>
    /// Replaces the default of 24 hours with the item's value.
    /// </summary>
    public override void ApplyData(SuperGiftItem Item)
    {
        Hours = Item.Hours;
    }
}
