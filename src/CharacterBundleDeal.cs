/*
 * A deal asset type that adds nothing to DealBase and is created from the Deals asset menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Deals/CharacterBundleDeal")]
public class CharacterBundleDeal : DealBase {
    public CharacterBundleDeal()
    {
        
    }
}
