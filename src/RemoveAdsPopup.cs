/*
 * Sells the single product named by ProductName through EasyMobile's InAppPurchasing. BuyUpgrade
 * shows a wait message, then either purchases at once or first initializes the IAP service with
 * one-shot handlers that purchase on success or show an error on failure. Purchase results reach
 * this popup only while it is enabled. A completed purchase logs analytics, grants the matching
 * shop item and plays a sound. Either outcome closes the wait message and destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Purchasing;
using EasyMobile;

public class RemoveAdsPopup : MonoBehaviour
{
	public string ProductName = "No_ads";

	public Text BuyButtonText;
	public Button BuyButton;

	/// <summary>
	/// Chooses the button label: the localized store price when GameManager returns a non-empty
	/// string, else a plain Buy label while a network is reachable, else a disabled Not Available
	/// label.
	/// </summary>
	public void ShowPopup()
	{
		string loc = GameManager.GetProductLocalizedString (ProductName);
		if (loc != string.Empty) {
			BuyButtonText.text = loc;
		} else if (Application.internetReachability != NetworkReachability.NotReachable) {
			BuyButtonText.text = "Buy".Localized ();
			BuyButton.interactable = true;
		} else {
			BuyButtonText.text = "Not Available".Localized ();
			BuyButton.interactable = false;
		}
	}

	/// <summary>
	/// The purchase handlers are attached here and detached in OnDisable, so a disabled or
	/// destroyed popup stops receiving purchase results.
	/// </summary>
	void OnEnable()
	{
		// Subcribe IAP events
		InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
		InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;
	}

	void OnDisable()
	{
		// Unsubscribe IAP events
		InAppPurchasing.PurchaseCompleted -= PurchaseCompletedHandler;
		InAppPurchasing.PurchaseFailed -= PurchaseFailedHandler;
	}

	void OnIAPFailed()
	{
		Debug.Log (">> IAP Failed");

		// Unsubcribe IAP Events
		InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
		InAppPurchasing.InitializeFailed -= OnIAPFailed;

		// Close the connection dialog
		GameManager.Instance.CloseMessages ();
		GameManager.Instance.ShowError ("Purchase Error".Localized (), "Couldn't connect to IAP Service. Please try again later.".Localized ());

	}

	/// <summary>
	/// Runs only after a BuyUpgrade that had to initialize the service, and then issues the same
	/// purchase the already-initialized path makes directly.
	/// </summary>
	void OnIAPSucceeded()
	{
		Debug.Log (">> IAP Succeeded");

		// Unsubcribe IAP Events
		InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
		InAppPurchasing.InitializeFailed -= OnIAPFailed;

		GameManager.Instance.CloseMessages ();
		InAppPurchasing.Purchase (ProductName);
	}

	void PurchaseCompletedHandler(IAPProduct product)
	{
		Debug.Log (">> Purchase completed");

		GameManager.Instance.CloseMessages ();

		// The price sent to analytics comes from the Unity product metadata, looked up by the
		// completed product's name.
		Product unityProduct = InAppPurchasing.GetProduct (product.Name);
		AnalyticsManager.Instance.BuyEvent (new BuyEventParams { BuyType = BuyType.Money, Place = "remove ads", ProductName = ProductName, Cost = (double)unityProduct.metadata.localizedPrice, Product = unityProduct});
		
		// The reward is granted through the shop item that has the same name as ProductName.
		Singleton<GameManager>.Instance.Config.Shop.GetShopItemByName(ProductName).GiveToPlayer();
		
		SoundManager.Instance.PlayEffect (SoundManager.Effects.Purchase);
		
		ClosePopup();
	}

	void PurchaseFailedHandler(IAPProduct product)
	{
		Debug.Log (">> Purchase failed");

		GameManager.Instance.CloseMessages ();
		
		ClosePopup ();
	}

	public void BuyUpgrade()
	{
		Debug.Log (">> Buying upgrade");
		
		if (!InAppPurchasing.IsInitialized ()) {
			Debug.Log ("IAP is not initialized");
			GameManager.Instance.ShowMessage ("Please wait".Localized (), "Connecting to IAP Service".Localized (), false);
			InAppPurchasing.InitializeSucceeded += OnIAPSucceeded;
			InAppPurchasing.InitializeFailed += OnIAPFailed;
			InAppPurchasing.InitializePurchasing ();    
		} else {
			GameManager.Instance.ShowMessage ("Please wait".Localized (), "Connecting to IAP Service".Localized (), false);
			InAppPurchasing.Purchase (ProductName);
		}
	}

	/// <summary>
	/// Destroys the whole popup object, then unloads unused assets and forces a garbage collection.
	/// </summary>
	public void ClosePopup()
	{
		Destroy (gameObject);
		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}
}
