/*
 * Shows a limited-time deal with its title, its icon or a matching special object, a price button
 * and a countdown, and handles the in-app purchase. BuyUpgrade buys at once when the store is
 * initialized; otherwise it starts initialization and buys from OnIAPSucceeded. Purchase results
 * arrive through store events that are subscribed while the popup is enabled. A completed purchase
 * reports analytics, gives the deal and closes the popup.
 */
using EasyMobile;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class DealPopup : MonoBehaviour
{
    [HideInInspector] public Deal CurrentDeal;

    public Text Title;
    
    public Image Icon;
    public GameObject[] Specials;
    
    public Text BuyButtonText;
    public Text TimerText;
    
    public Button BuyButton;
    
    public void ShowPopup(Deal deal)
    {
        CurrentDeal = deal;
        
        Icon.gameObject.SetActive(true);
        
        Title.text = CurrentDeal.Title.Localized();
        Icon.sprite = CurrentDeal.Image;

        // A special object whose name equals the deal name replaces the icon; every other special
        // is hidden.
        foreach (var special in Specials)
        {
            if (special.name == deal.Name)
            {
                Icon.gameObject.SetActive(false);
                special.SetActive(true);
            }
            else
            {
                special.SetActive(false);
            }
        }

        var price = GameManager.GetProductLocalizedString(CurrentDeal.Name);
        
        // Without a localized price the button still works online with a generic label, and it is
        // disabled offline.
        if (price != string.Empty)
        {
            BuyButtonText.text = string.Format("Get deal for {0}".Localized(), price);
            BuyButton.interactable = true;
        }
        else
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                BuyButtonText.text = "Buy".Localized();
                BuyButton.interactable = true;
            }
            else
            {
                BuyButtonText.text = "Not Available".Localized();
                BuyButton.interactable = false;
            }
        }

        // E.g. 1 day, 2 h, 5 min and 9 s remaining shows as 26:05:09.
        var end = CurrentDeal.TimeToEnd();
        
        TimerText.text = string.Format(string.Format("{0:00}:{1:00}:{2:00}", (int)end.TotalHours, end.Minutes, end.Seconds));
    }

    private void OnEnable()
    {
        // Store purchase events are handled only while the popup is enabled, so a result that
        // arrives after disabling does nothing here.
        InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
        InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;
    }

    private void OnDisable()
    {
        InAppPurchasing.PurchaseCompleted -= PurchaseCompletedHandler;
        InAppPurchasing.PurchaseFailed -= PurchaseFailedHandler;
    }
    
    private void OnDestroy()
    {
        // A popup closed while the store still initializes does not start the purchase later.
        InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
        InAppPurchasing.InitializeFailed -= OnIAPFailed;
    }
    
    void PurchaseCompletedHandler(IAPProduct product)
    {
        // Closes the waiting message that BuyUpgrade opened.
        Singleton<GameManager>.Instance.CloseMessages();

        Product p = InAppPurchasing.GetProduct(product.Name);
        Singleton<AnalyticsManager>.Instance.BuyEvent(new BuyEventParams
        {
            BuyType = BuyType.Money, 
            Place = "deal",
            ProductName = CurrentDeal.Name,
            Cost = (double) p.metadata.localizedPrice,
            Product = p,
        });

        CurrentDeal.GiveToPlayer();
        
        Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.Purchase);
        
        ClosePopup();
    }
    
    void PurchaseFailedHandler(IAPProduct product)
    {
        // A failed purchase closes the waiting message and the popup without showing any error.
        Singleton<GameManager>.Instance.CloseMessages();

        Destroy(gameObject);
    }
    
    private void OnIAPFailed()
    {
        // Both initialization handlers are removed first, so a single initialization result is
        // handled only once.
        InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
        InAppPurchasing.InitializeFailed -= OnIAPFailed;
        
        Singleton<GameManager>.Instance.CloseMessages();
        // After a failed initialization an error is shown and the popup stays open for another
        // try.
        Singleton<GameManager>.Instance.ShowError("Purchase Error".Localized(), "Couldn't connect to IAP Service. Please try again later.".Localized());
    }

    private void OnIAPSucceeded()
    {
        InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
        InAppPurchasing.InitializeFailed -= OnIAPFailed;
        
        Singleton<GameManager>.Instance.CloseMessages();

        InAppPurchasing.Purchase(CurrentDeal.Name);
    }
    
    public void BuyUpgrade()
    {
        if (!InAppPurchasing.IsInitialized())
        { 
           Singleton<GameManager>.Instance.ShowMessage("Please wait".Localized(), "Connecting to IAP Service".Localized(), false);

           // The handlers are subscribed before initialization starts, so its result reaches this
           // popup.
           InAppPurchasing.InitializeSucceeded += OnIAPSucceeded;
           InAppPurchasing.InitializeFailed += OnIAPFailed;
           InAppPurchasing.InitializePurchasing();
        }
        else
        {
            // Shows the same waiting message as the initialization path; the purchase handlers
            // close it.
            Singleton<GameManager>.Instance.ShowMessage("Please wait".Localized(), "Connecting to IAP Service".Localized(), false);

            InAppPurchasing.Purchase(CurrentDeal.Name);
        }
    }

    public void ClosePopup()
    {
        Destroy(gameObject);
    }

    private void FixedUpdate()
    {
        // Only hours, minutes and seconds are shown; whole days in the remaining time count as
        // hours.
        var end = CurrentDeal.TimeToEnd();
        
        // The countdown stops updating while the buy button is disabled.
        if (BuyButton.interactable)
            TimerText.text = string.Format(string.Format("{0:00}:{1:00}:{2:00}", (int)end.TotalHours, end.Minutes, end.Seconds));
    }
}
