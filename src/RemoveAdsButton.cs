/*
 * Remove-ads button that destroys itself once ads are removed; otherwise it labels itself with the
 * localized text and the product's price string.
 */
using UnityEngine.UI;
using UnityEngine;

public class RemoveAdsButton : MonoBehaviour {

	public Text ButtonText;

	public string Text = "Remove Ads";

	// Use this for initialization
	void Start () {

		if (!Singleton<StatisticsManager>.Instance.AdsRemoved) {
			// Syncs the saved flag with store ownership, only from false to true.
			Singleton<StatisticsManager>.Instance.AdsRemoved = EasyMobile.InAppPurchasing.IsProductOwned("No_ads");
		}

		string ProductLocalizedString = GameManager.GetProductLocalizedString("No_ads");

		if (Singleton<StatisticsManager>.Instance.AdsRemoved) {
			Destroy(gameObject);
		} else if (ButtonText != null) {
			ButtonText.text = string.Format("{0} {1}", Text.Localized(), ProductLocalizedString);
		}
	}

	public void RemoveAds() {
        
		// Opens GameManager's remove-ads screen.
		Singleton<GameManager>.Instance.ShowRemoveAds();
	}
}
