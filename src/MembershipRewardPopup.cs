/*
 * Popup that grants 1000 gold as a membership reward, records today as the claim date and then
 * destroys itself.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MembershipRewardPopup : MonoBehaviour {

    void OnEnable() {
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public void ClaimReward() {
        Singleton<StatisticsManager>.Instance.ClaimCoinsDiamondMembershipDateTime = DateTime.Today;
        Singleton<Player>.Instance.AddGold(1000, true);
    }

    public void OnClickClaim() {
        ClosePopup();
    }

    public void ClosePopup() {
        // Every close claims, so each path that reaches ClosePopup grants the reward before assets
        // are unloaded and a collection is forced.
        ClaimReward();
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
