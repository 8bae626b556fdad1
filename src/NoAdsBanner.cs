/*
 * Runs the no-ads in-app purchase. OnClickBuy checks connectivity, shows a wait message and sets
 * _buying, then calls the store, or in the editor calls the completion handler directly.
 * PurchaseCompletedHandler acts only on the no-ads product while _buying is set. It logs an
 * analytics buy event, plays a sound, gives the item to the player, raises OnPurchaseNoAds and
 * hides the banner. Store handlers are attached only while the component is enabled.
 */
using UnityEngine;


public class NoAdsBanner : MonoBehaviour {

    public GameObject Button;

    public delegate void NoAdsEvent();
    public event NoAdsEvent OnPurchaseNoAds;

    /// <summary>
    /// Filled lazily by CurrentShopItem from the config shop.
    /// </summary>
    protected IAPShopItem _currentShopItem;

    protected string IAPName = "No_ads";

    protected string Place = "no_ads menu";

    /// <summary>
    /// Set when a purchase starts here, cleared on completion or failure.
    /// </summary>
    bool _buying;

    public IAPShopItem CurrentShopItem {
        get { 
            if (_currentShopItem == null) {
                _currentShopItem = Singleton<GameManager>.Instance.Config.Shop.GetShopItemByName(IAPName);
            }
            return _currentShopItem;
        }
        set { _currentShopItem = value; }
    }

    public void Start() {
        // The button is hidden once ads are already removed.
        if (Button != null) {
            Button.gameObject.SetActive(!Singleton<StatisticsManager>.Instance.AdsRemoved);
        }

        // In a battle set up as a tutorial the whole banner is switched off.
        if (FindObjectOfType<BattleManager>() != null && Singleton<BattleConfiguration>.Instance.IsTutorial) {
            gameObject.SetActive(false);
        }
    }

    public void OpenNoAdsScreen() {
        MainMenuScreen.Instance.OnNoAdsPressed();
    }

    public void BuyNoAds(string place) {
        OnClickBuy(place);
    }

    void OnEnable() { 
        EasyMobile.InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
        EasyMobile.InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;
    }

    void OnDisable() { 
        EasyMobile.InAppPurchasing.PurchaseCompleted -= PurchaseCompletedHandler;
        EasyMobile.InAppPurchasing.PurchaseFailed -= PurchaseFailedHandler;
    }

    private void PurchaseCompletedHandler(EasyMobile.IAPProduct product) {
        // Store events come for every product and every buyer; only the no-ads purchase started
        // here is handled, the shop grants its own.
        if (product.Name != IAPName || !_buying) {
            return;
        }
        _buying = false;
        // Closes the wait message opened by OnClickBuy.
        Singleton<GameManager>.Instance.CloseMessages();

        // With no matching shop item nothing is granted, though the wait message is already
        // closed.
        if (CurrentShopItem != null) {
            UnityEngine.Purchasing.Product Product = EasyMobile.InAppPurchasing.GetProduct(product.Name);
            // The store product supplies the localized price for analytics; without it the
            // purchase is still granted.
            if (Product != null) {
                AnalyticsManager.Instance.BuyEvent(new BuyEventParams() { 
                    BuyType = BuyType.Money,
                    Place = Place,
                    ProductName = CurrentShopItem.Name,
                    Cost = (double)Product.metadata.localizedPrice,
                    Product = Product
                });
            }


            SoundManager.Instance.PlayEffect(SoundManager.Effects.Purchase, 1f, 0f);
            CurrentShopItem.GiveToPlayer();
            if (OnPurchaseNoAds != null) {
                OnPurchaseNoAds();
            }
            GameManager.Instance.ToggleNoAdsBanner(false);
        }
    }

    /// <summary>
    /// Any failure clears the flag, whatever product it concerns.
    /// </summary>
    private void PurchaseFailedHandler(EasyMobile.IAPProduct product) {
        _buying = false;
        Singleton<GameManager>.Instance.CloseMessages();
    }

    public void OnClickBuy(string ShowPlace = "no_ads menu") {
        Place = ShowPlace;
        // Only the default place refreshes the old current screen.
        if (ShowPlace == "no_ads menu") {
            GameManager.RefreshOldCurrentScreen();
        }
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            GameManager.Instance.ShowError("Try again later".Localized(), "Can not connect to Store".Localized(), true, null);
            return;
        }

        GameManager.Instance.ShowMessage("Please wait".Localized(), "Connecting to IAP Service".Localized(), true, null);
        _buying = true;
        // In the editor no store is contacted; the handler runs at once with the product found by
        // name, and passes its name check only if the shop item name equals IAPName.
        if (ApplicationPlatform.IsEditor()) {
            EasyMobile.IAPProduct editorProduct = EasyMobile.InAppPurchasing.GetIAPProductByName(CurrentShopItem.Name);
            PurchaseCompletedHandler(editorProduct);
        }
        else {
            EasyMobile.InAppPurchasing.Purchase(CurrentShopItem.Name);
        }
    }

}
