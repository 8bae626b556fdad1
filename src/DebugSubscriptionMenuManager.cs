/*
 * Debug screen for the diamond membership subscription and the VIP popup A/B type. Start refreshes
 * the membership expiry on StatisticsManager and shows the current RSManager.VIPScreenType on the
 * button. The force and reset buttons write StatisticsManager fields directly. TogglePopupType
 * advances the type through a fixed cycle, reports it to Amplitude as a user property and
 * refreshes the button label.
 */
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class DebugSubscriptionMenuManager : MonoBehaviour
{
    public Button PopupTypeButton;

    public void Start()
    {
        StatisticsManager.Instance.UpdateDiamondMembershipExpiredDate();
        UpdateABTestingButtons();
    }

    public void UpdateABTestingButtons()
    {
        // The label is the button's first child Text and shows the raw type string.
        PopupTypeButton.GetComponentInChildren<Text>().text = RSManager.Instance.VIPScreenType;
    }

    public void ForceSubscribe()
    {
        StatisticsManager.Instance.IsForceDiamondMembershipSubscribed = true;
    }

    public void ForceUnsubscribe()
    {
        StatisticsManager.Instance.IsForceDiamondMembershipSubscribed = false;
        // Clearing the force flag alone would leave any stored expiry in place. So the expiry is
        // set to the earliest possible date and the coin-claim time to the latest.
        StatisticsManager.Instance.DiamondMembershipExpiredDate = DateTime.MinValue;
        StatisticsManager.Instance.ClaimCoinsDiamondMembershipDateTime = DateTime.MaxValue;
    }

    public void ResetDiamondReward()
    {
        // Puts the last claim two days in the past: a reset at noon records noon two days earlier.
        StatisticsManager.Instance.ClaimCoinsDiamondMembershipDateTime = DateTime.Now.Subtract(TimeSpan.FromDays(2));
    }

    public void BackToDebugMenu()
    {
        SceneManager.LoadScene("DebugMenu");
    }

    public void TogglePopupType()
    {
        // The cycle runs from empty or B1B3CH to Full1, then Full1 through Full4, then Marketing1
        // to Marketing3. Marketing3 and any unknown value fall to default and become B1B3CH, which
        // starts the cycle again.
        switch(RSManager.Instance.VIPScreenType)
        {
            case "":
            case "B1B3CH":
                RSManager.Instance.VIPScreenType = "Full1";
                break;
            case "Full1":
                RSManager.Instance.VIPScreenType = "Full2";
                break;
            case "Full2":
                RSManager.Instance.VIPScreenType = "Full3";
                break;
            case "Full3":
                RSManager.Instance.VIPScreenType = "Full4";
                break;
            case "Full4":
                RSManager.Instance.VIPScreenType = "Marketing1";
                break;
            case "Marketing1":
                RSManager.Instance.VIPScreenType = "Marketing2";
                break;
            case "Marketing2":
                RSManager.Instance.VIPScreenType = "Marketing3";
                break;
            default:
                RSManager.Instance.VIPScreenType = "B1B3CH";
                break;
        }

        Amplitude.Instance.setUserProperty("VIP screen type", RSManager.Instance.VIPScreenType);

        UpdateABTestingButtons();
    }
}
