/*
 * Shows the no-ads purchase screen. Other screens add objects to the shared static DisabledObjects
 * list; Show hides them, and back or a completed NoAdsBanner purchase shows them again before
 * closing. On each enable the screen copies the banner's price and builds a crossed-out reference
 * price from it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class NoAdsScreen : SimpleMenu<NoAdsScreen>
{
    protected static List<GameObject> _disabledObjects;

    public GameObject DiscountText;
    public GameObject PriceText;
    public GameObject CrossLine;
    public GameObject NoConnectionText;

    public NoAdsBanner Banner;

    /// <summary>
    /// The list is created on first read, so callers can add to it without a null check.
    /// </summary>
    public static List<GameObject> DisabledObjects
    {
        get
        {
            if (_disabledObjects == null)
            {
                _disabledObjects = new List<GameObject>();
            }

            return _disabledObjects;
        }

        set { _disabledObjects = value; }
    }

    protected static void ToggleUI(bool isActivate)
    {
        foreach (GameObject gameObject in DisabledObjects)
        {
            // Unity's null check also skips registered objects that have been destroyed.
            if (gameObject != null)
            {
                gameObject.SetActive(isActivate);
            }
        }
    }

    public static new void Show()
    {
        GameAdManager.UnmuteGame();
        NoAdsScreen.Open();
        ToggleUI(false);
    }

    public override void OnBackPressed()
    {
        ToggleUI(true);
        NoAdsScreen.Close();
    }

    private void Awake()
    {
        // Awake runs before OnEnable, so Banner is set before the price is read there.
        Banner = FindObjectOfType<NoAdsBanner>();
    }

    private void Start()
    {
        Banner.OnPurchaseNoAds += () =>
        {
            ToggleUI(true);
            NoAdsScreen.Close();
        };
    }

    private void OnEnable()
    {
        PriceText.GetComponent<Text>().text = Banner.CurrentShopItem.MoneyValue;

        // With a decimal price above zero, the old price is twice that price truncated plus .99:
        // 2.99 gives 5.98, then 5, so the currency followed by 5.99. Otherwise the no-connection
        // text replaces the cross line.
        if (Banner.CurrentShopItem.MoneyDecimal > 0)
        {
            DiscountText.GetComponent<Text>().text = Banner.CurrentShopItem.MoneyCurrency +
                                                      (int) (Banner.CurrentShopItem.MoneyDecimal * 2) + ".99";

            NoConnectionText.SetActive(false);
            CrossLine.SetActive(true);
        }
        else
        {
            NoConnectionText.SetActive(true);
            CrossLine.SetActive(false);
        }
    }

    public void OnClickBuy()
    {
        Banner.OnClickBuy("no_ads menu");
    }
}
