/*
 * Builds and runs the in-app shop screen. PopulateIAPItems rebuilds the tile list from the shop
 * config, both on Start and after every purchase outcome. Each tile's Buy reaches StartPurchase,
 * which records the chosen item in _currentShopItem and routes it to an offerwall, a rewarded
 * video or a store purchase. The store's completed and failed events are subscribed only while the
 * screen is enabled; both close the waiting message opened by StartPurchase, and a completed
 * purchase also logs analytics and grants the recorded item. Rewarded videos grant it through
 * GiveGoldForAds instead.
 */
using EasyMobile;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Purchasing;
using System.Linq;

/// <summary>
/// Control In-App Screen behavior.
/// </summary>
public class IAPScreen : SimpleMenu<IAPScreen>
{
    public GameObject IAPItemPrefab;
    public GameObject IAPItemList;
    public Text IAPTitle;

    private IAPShopItem _currentShopItem;

    List<IAPShopItem> _IAPItemsList = new List<IAPShopItem>();

    public HorizontalItemSelector HorizontalItemSelector;

    #region Inventory Item Handling

    /// <summary>
    /// Destroys all items that are currently inside the inventory panel.
    /// </summary>
    private void RemoveIAPItems()
    {
        // Unity defers Destroy to the end of the frame, so childCount and the child indices stay
        // stable while this loop runs.
        for (int i = 0; i < HorizontalItemSelector.ContentPanel.childCount; i++)
        {
            Destroy(HorizontalItemSelector.ContentPanel.GetChild(i).gameObject);
        }
        _IAPItemsList.Clear();
    }

    /// <summary>
    /// Fills the inventory with all items that are currently in the list of shop items.
    /// </summary>
    private void PopulateIAPItems()
    {
        this.RemoveIAPItems();

        int index = 0;

        _IAPItemsList.AddRange(GameManager.Instance.Config.Shop.IAPItems);

        // Items are ordered by their Order value; List.Sort is not stable, so items sharing an
        // Order may appear in any relative order.
        _IAPItemsList.Sort((i1, i2) => i1.Order.CompareTo(i2.Order));
        foreach (IAPShopItem item in _IAPItemsList.ToArray())
        {
            // Items for which IsActual returns false are skipped and do not advance index, so
            // index counts only the tiles actually created.
            if (!item.IsActual())
                continue;

            var itemGO = Instantiate(IAPItemPrefab);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the new parent.
            itemGO.transform.SetParent(IAPItemList.transform, false);

            itemGO.GetComponent<IAPItem>().Init(item, this, index);

            index++;
        }
        // Scrolls the list back to its first tile.
        this.HorizontalItemSelector.ScrollRect.horizontalNormalizedPosition = 0;
    }

    public void SetMessage(string message)
    {
        this.IAPTitle.text = message;
    }

    /// <summary>
    /// Updates all the items in the inventory.
    /// </summary>
    private void UpdateIAPItems()
    {
        foreach (IAPItem iapItem in IAPItemList.GetComponentsInChildren<IAPItem>())
        {
            iapItem.UpdateShopItem();
        }
    }
    #endregion

    #region UI Methods 
    /// <summary>
    /// Opens the Item Screen.
    /// </summary>
    public static void Show()
    {
        Menu<IAPScreen>.Open();
        // Sorting order 4 is applied after Open so this canvas draws above canvases with a lower
        // order.
        Menu<IAPScreen>.Instance.GetCanvas().sortingOrder = 4;
    }

    #endregion

    private void OnEnable()
    {
        EasyMobile.InAppPurchasing.PurchaseCompleted += this.PurchaseCompletedHandler;
        EasyMobile.InAppPurchasing.PurchaseFailed += this.PurchaseFailedHandler;

        UpdateIAPItems();
        // The canvas is pointed at the current main camera each time the screen is enabled.
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    private void OnDisable()
    {
        EasyMobile.InAppPurchasing.PurchaseCompleted -= this.PurchaseCompletedHandler;
        EasyMobile.InAppPurchasing.PurchaseFailed -= this.PurchaseFailedHandler;
    }

    private void PurchaseCompletedHandler(IAPProduct product)
    {
        GameManager.Instance.CloseMessages();
        // With no recorded item nothing is granted or logged, but the list is still rebuilt.
        if (this._currentShopItem != null)
        {
            // The Unity IAP product is looked up by name to report its localized price in the buy
            // event.
            Product p = EasyMobile.InAppPurchasing.GetProduct(product.Name);
            AnalyticsManager.Instance.BuyEvent(new BuyEventParams
            {
                BuyType = BuyType.Money,
                Place = "in-app shop",
                ProductName = this._currentShopItem.Name,
                Cost = (double)p.metadata.localizedPrice,
                Product = p
            });
            SoundManager.Instance.PlayEffect(SoundManager.Effects.Purchase);
            _currentShopItem.GiveToPlayer();
        }
        this.PopulateIAPItems();
    }
    private void PurchaseFailedHandler(IAPProduct product)
    {
        GameManager.Instance.CloseMessages();
        this.PopulateIAPItems();
    }

    public void GiveGoldForAds(bool success)
    {
        // A skipped or failed video grants nothing.
        if (!success)
        {
            return;
        }
        _currentShopItem.GiveToPlayer();
    }

    public void StartPurchase(IAPShopItem shop_item)
    {
        GameManager.RefreshOldCurrentScreen();
        this._currentShopItem = shop_item;

        switch (shop_item.SpecialItemName)
        {
            case IAPShopItem.IAPSpecialItem.Offerwall:
                if (IronSource.Agent.isOfferwallAvailable())
                {
                    IronSource.Agent.showOfferwall("DefaultOfferWall");
                }
                else
                {
                    GameManager.Instance.ShowError("Sorry no ads".Localized(), "Reward ad is not available now".Localized());
                }
                break;
            case IAPShopItem.IAPSpecialItem.WatchAds:
                GameAdManager.ShowVideoForReward(GiveGoldForAds, AdLocation.ItemStore, "free coins in-app");
                break;
            default:
                GameManager.Instance.ShowMessage("Please wait".Localized(), "Connecting to IAP Service".Localized());
                // The shop item's Name is used as the store product name; the outcome arrives
                // through the handlers subscribed in OnEnable.
                InAppPurchasing.Purchase(this._currentShopItem.Name);
                break;
        }
    }
    // Use this for initialization
    void Start()
    {
        this.PopulateIAPItems();
    }

    // Update is called once per frame
    void Update()
    {
	}
}
