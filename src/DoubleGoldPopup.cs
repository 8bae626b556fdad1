/*
 * Offers a purchase of the product named by ProductName. ShowPopup puts the store's localized
 * price on the buy button, or disables the button when the price string is empty. Purchase
 * handlers are attached only while the object is enabled. A completed purchase logs a buy event,
 * sets the player's DoubleGold flag, plays a sound and destroys the popup; a failed one only
 * destroys it.
 */
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;


public class DoubleGoldPopup : MonoBehaviour
{
    public Text BuyButtonText;
    public Button BuyButton;
    public string ProductName = "double_gold";

    public void ShowPopup()
    {
        string locPrice = GameManager.GetProductLocalizedString(ProductName);
        if (locPrice != string.Empty)
        {
            BuyButtonText.text = locPrice;
        }
        else
        {
            BuyButtonText.text = "Not Available";
            BuyButton.interactable = false;
        }
    }

    void OnEnable()
    {
        InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
        InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;
    }

    void OnDisable()
    {
        InAppPurchasing.PurchaseCompleted -= PurchaseCompletedHandler;
        InAppPurchasing.PurchaseFailed -= PurchaseFailedHandler;
    }

    void PurchaseCompletedHandler(IAPProduct product)
	{
		var item = InAppPurchasing.GetProduct(product.Name);

		Singleton<AnalyticsManager>.Instance.BuyEvent(new BuyEventParams {
			BuyType = BuyType.Money,
			Place = "double gold",
			ProductName = ProductName,
			Cost = (double)item.metadata.localizedPrice,
			Product = item
		});

		Singleton<Player>.Instance.DoubleGold = true;
        SoundManager.Instance.PlayEffect(SoundManager.Effects.Purchase);
        ClosePopup();
    }

    void PurchaseFailedHandler(IAPProduct product)
    {
        ClosePopup();
    }

    public void BuyUpgrade()
    {
        // The outcome arrives later through the PurchaseCompleted or PurchaseFailed handlers, not
        // from this call.
        InAppPurchasing.Purchase(ProductName);
    }

    public void ClosePopup()
    {
        Destroy(gameObject);
    }
}
