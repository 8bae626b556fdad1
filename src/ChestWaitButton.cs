/*
 * Opens the boost popup for the bonus container's chest, but only when that chest reports its
 * boost unlocked.
 */
using UnityEngine;

public class ChestWaitButton : MonoBehaviour
{
    public GameObject BonusContainer;

    public void OpenChestBoostWindow()
    {
        var chestName = BonusContainer.GetComponent<BonusContainer>().ChestName;
        
        if (Singleton<GameManager>.Instance.Config.ChestAndDaily.GetChest(chestName).IsBoostChestUnlock())
        {
            Singleton<GameManager>.Instance.ShowBoostChestPopup(BonusContainer);
        }
    }
}
