/*
 * Fills one shop tile from an IAPShopItem config and forwards taps to the shop screen. Init stores
 * the config and calls UpdateShopItem, which sets sprites, price and description, then shows
 * either a numeric gold value or a text value depending on the special item kind. IAPScreen calls
 * UpdateShopItem again to refresh tiles already shown. Buy hands the stored config to the open
 * IAPScreen instance, which performs the purchase.
 */
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Manage UI of IAP Shop Item, and apply configs.
/// </summary>
public class IAPItem : MonoBehaviour
{
    [HideInInspector]
    public IAPShopItem ShopItem;

    private IAPScreen _iapScreen;

    public Button MainButton;
    public Image BackgroundImage;
    public Image IconImage;
    public Image SaleImage;

    public GameObject GoldValueObject;
    public Text GoldValueText;

    public GameObject TextValueObject;
    public Text ValueText;

    public Text PriceText;
    public Text DescriptionText;

    public void UpdateShopItem()
    {
        BackgroundImage.sprite = ShopItem.Background;
        IconImage.sprite = ShopItem.Icon;
        SaleImage.gameObject.SetActive(this.ShopItem.OnSale);

        PriceText.text = this.ShopItem.MoneyValue;

        // An empty description leaves DescriptionText as it was, so the prefab's default text and
        // visibility stand.
        if (ShopItem.Description.Length > 0)
        {
            this.DescriptionText.text = ShopItem.Description.Localized();
            DescriptionText.gameObject.SetActive(true);
        }
        if (ShopItem.SpecialItemName != IAPShopItem.IAPSpecialItem.None)
        {
            GoldValueObject.SetActive(false);
            TextValueObject.SetActive(true);
            ValueText.text = ShopItem.SpecialItemName == IAPShopItem.IAPSpecialItem.WatchAds ? this.ShopItem.SpecialItemText : this.ShopItem.SpecialItemText.Localized();

            switch (ShopItem.SpecialItemName)
            {
                // Watch-ads tiles switch back to the gold display, show the reward text as the
                // amount and replace the price with a localized label.
                case IAPShopItem.IAPSpecialItem.WatchAds:
                    GoldValueObject.SetActive(true);
                    TextValueObject.SetActive(false);
                    GoldValueText.text = this.ShopItem.SpecialItemText.ToString();
                    PriceText.text = "Watch Ads".Localized();
                    break;
            }
            this.PriceText.gameObject.SetActive(this.ShopItem.IsShowPrice);
        }
        else
        {
            GoldValueObject.SetActive(true);
            TextValueObject.SetActive(false);
            // The custom format groups the digits in threes, with spaces as separators.
            GoldValueText.text = ShopItem.Item.Value.ToString("# ### ### ### ###");
        }
    }
    public void Init(IAPShopItem config, IAPScreen iap_screen, int page)
    {
        this._iapScreen = iap_screen;
        this.ShopItem = config;
        this.UpdateShopItem();
    }
    public void Buy()
    {
        Menu<IAPScreen>.Instance.StartPurchase(ShopItem);
    }
}
