/*
 * Drives a subscription purchase popup. OnEnable hooks the store's purchase events, fills the
 * price and character-count texts, and shows either the price texts or the no-connection texts
 * depending on whether a positive price is known. It also starts a looping character showcase,
 * which OnDisable stops, along with unhooking the events. OnClickBuy checks connectivity, shows a
 * wait message and starts the purchase, or in the editor calls the completion handler directly.
 * That handler grants membership and gold, refreshes open menus and raises the game's subscription
 * event, then ClosePopup destroys the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using EasyMobile;
using Spine.Unity;

public class SubscriptionPopup : MonoBehaviour
{
    public const string ProductID = "com.branoza.zombiesvshumans.iap.diamond_week.free";

    public Text NumberCharacters;
    public List<Text> PriceTexts;
    public List<Text> NoConnectionTexts;
    public List<Text> Terms;
    public List<TMPro.TextMeshProUGUI> TermsMeshPro;
    public GameObject Showcase;

    public string PlaceOfAd;
    protected int CurrentShowcaseIndex;
    public float ShowcaseTimeout = 2f;
    public float ShowcaseDelay = 0.17f;

    /// <summary>
    /// Backing field; the SubscriptionItem getter reloads it from the shop config whenever it is
    /// null, so it stays null if the config has no item with ProductID.
    /// </summary>
    protected SubscriptionItem _subscriptionItem;
    protected SubscriptionItem SubscriptionItem
    {
        get
        {
            if (_subscriptionItem == null)
            {
                RefreshSubscriptionItem();
            }

            return _subscriptionItem;
        }
        set
        {
            _subscriptionItem = value;
        }
    }

    public void RefreshSubscriptionItem()
    {
        _subscriptionItem = Singleton<GameManager>.Instance.Config.Shop.GetSubscriptionItemById(ProductID);
    }

    /// <summary>
    /// Endless loop, ended only by StopAllCoroutines in OnDisable or by destroying the popup. Each
    /// character stays visible for ShowcaseTimeout minus ShowcaseDelay, then is hidden for
    /// ShowcaseDelay; with the defaults 2 and 0.17 that is 1.83 s shown and 0.17 s hidden.
    /// </summary>
    public IEnumerator InitShowcase()
    {
        Animator ShowcaseAnimator = Showcase.GetComponent<Animator>();
        while (true)
        {
            foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.CharactersBySubscription())
            {
                // Clears the previous character before spawning the next one under Showcase.
                Showcase.transform.Clear();
                GameObject CharacterGO = Instantiate(character.CharacterPrefab, Showcase.transform.position, Showcase.transform.rotation, Showcase.transform);
                SkeletonAnimation SkeletonAnimation = CharacterGO.GetComponent<SkeletonAnimation>();
                SkeletonAnimation.Initialize(false);
                SkeletonAnimation.AnimationState.SetAnimation(0, CharacterGO.GetComponent<SpineController>().IdleAnimation, true);
                // Puts the Spine mesh on the "UI" sorting layer at order 1000, so it sorts in
                // front of lower-order renderers on that layer.
                CharacterGO.GetComponent<MeshRenderer>().sortingOrder = 1000;
                CharacterGO.GetComponent<MeshRenderer>().sortingLayerName = "UI";

                CharacterGO.transform.Rotate(0f, 180f, 0f);

                ShowcaseAnimator.SetBool("IsShow", true);

                yield return new WaitForSeconds(ShowcaseTimeout - ShowcaseDelay);

                ShowcaseAnimator.SetBool("IsShow", false);
                yield return new WaitForSeconds(ShowcaseDelay);
            }
        }
    }

    /// <summary>
    /// Inverts the flag: opening the popup (true) turns the game manager's character showcase off,
    /// and closing it (false) turns that showcase back on.
    /// </summary>
    void Toggle(bool IsActive)
    {
        Singleton<GameManager>.Instance.ToggleCharacterShowcase(!IsActive);
    }

    void OnEnable()
    {
        UI.ToggleUI(gameObject, true);
        Toggle(true);
        GetComponent<Canvas>().worldCamera = Camera.main;

        // Added here and removed in OnDisable, so the handlers only run while the popup is active,
        // and re-enabling does not add them twice.
        InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
        InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;
        
        foreach (Text PriceText in PriceTexts)
        {
            // Localizes the price template and puts the store price string into its {0}
            // placeholder.
            PriceText.text = PriceText.text.Localized().Replace("{0}", SubscriptionItem.MoneyLocalizedString); ;
        }

        NumberCharacters.text = NumberCharacters.text.Replace("{0}", Singleton<GameManager>.Instance.Config.GameSettings.CharactersBySubscription().Count.ToString()); ;

        foreach (Text Term in Terms)
        {
            Term.text = Term.text.Replace("iTunes", "Google Play");
        }

        foreach (TMPro.TextMeshProUGUI TermMeshPro in TermsMeshPro)
        {
            TermMeshPro.text = TermMeshPro.text.Replace("iTunes", "Google Play");
        }

        // A price of zero or less triggers one reload of the item from the config before the
        // visibility choice below.
        if (SubscriptionItem.MoneyDecimal <= 0)
        {
            RefreshSubscriptionItem();
        }

        // A positive price shows the price texts and hides the no-connection texts; otherwise the
        // reverse.
        if (SubscriptionItem.MoneyDecimal > 0)
        {
            foreach (Text NoConnectionText in NoConnectionTexts)
            {
                NoConnectionText.gameObject.SetActive(false);
            }

            foreach (Text PriceText in PriceTexts)
            {
                PriceText.gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (Text NoConnectionText in NoConnectionTexts)
            {
                NoConnectionText.gameObject.SetActive(true);
            }

            foreach (Text PriceText in PriceTexts)
            {
                PriceText.gameObject.SetActive(false);
            }
        }

        if (Showcase != null)
        {
            StartCoroutine(InitShowcase());
        }
    }

    void OnDisable()
    {
        InAppPurchasing.PurchaseCompleted -= PurchaseCompletedHandler;
        InAppPurchasing.PurchaseFailed -= PurchaseFailedHandler;

        StopAllCoroutines();

        Toggle(false);
    }

    void OnDestroy()
    {
        Toggle(false);
    }

    /// <summary>
    /// Cost is the store product's localized price as a double, or 0 when the store has no product
    /// under that name.
    /// </summary>
    BuyEventParams GetBuyEventParameters(IAPProduct iapProduct)
    {
        return new BuyEventParams()
        {
            Place = PlaceOfAd,
            ProductName = iapProduct.Name,
            Cost = InAppPurchasing.GetProduct(iapProduct.Name) != null ? (double)InAppPurchasing.GetProduct(iapProduct.Name).metadata.localizedPrice : 0.0,
            Product = InAppPurchasing.GetProduct(iapProduct.Name),
        };
    }

    /// <summary>
    /// The wait message is closed first in every case. Rewards run only when SubscriptionItem is
    /// non-null, while the popup is closed either way.
    /// </summary>
    void PurchaseCompletedHandler(IAPProduct product)
    {
        Singleton<GameManager>.Instance.CloseMessages();

        if (SubscriptionItem != null)
        {
            if (InAppPurchasing.GetProduct(product.Name) != null)
            {
                Singleton<AnalyticsManager>.Instance.SubscriptionEvent(GetBuyEventParameters(product));
            }
            Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.Purchase);
            Singleton<StatisticsManager>.Instance.UpdateDiamondMembershipExpiredDate();
            Singleton<StatisticsManager>.Instance.ClaimCoinsDiamondMembershipDateTime = System.DateTime.Today;

            // In the editor, the expiry date set by the regular update is overwritten to one day
            // from now.
            if (ApplicationPlatform.IsEditor())
            {
                //only in editor
                Singleton<StatisticsManager>.Instance.DiamondMembershipExpiredDate = System.DateTime.Now.AddDays(1);
            }

            // claim coins
            Singleton<Player>.Instance.AddGold(1000, false);

            if (Menu<CharacterSelectionScreen>.Instance != null)
            {
                Menu<CharacterSelectionScreen>.Instance.Refresh();
            }
            if (Menu<MainMenuScreen>.Instance != null)
            {
                Menu<MainMenuScreen>.Instance.RefreshButtons();
            }

            Singleton<GameManager>.Instance.OnSubscriptionEvent.Invoke();
        }

        ClosePopup();
    }

    void PurchaseFailedHandler(IAPProduct product)
    {
        Singleton<GameManager>.Instance.CloseMessages();
    }

    /// <summary>
    /// Turns the game manager's showcase back on, then destroys the popup and frees unused assets
    /// and memory.
    /// </summary>
    public void ClosePopup()
    {
        Toggle(false);

        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public void OnClickBuy()
    {
        // With no network, no purchase is attempted, and an error message is shown instead.
        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            Singleton<GameManager>.Instance.ShowError("Try again later".Localized(), "Can not connect to Store".Localized(), true, null);
            return;
        }

        // The popup UI is turned off while the wait message is up, and the message callback turns
        // it back on.
        UI.ToggleUI(gameObject, false);
        Singleton<GameManager>.Instance.ShowMessage(
            "Please wait".Localized(),
            "Connecting to IAP Service".Localized(),
            true,
            (isSuccess) =>
            {
                UI.ToggleUI(gameObject, true);
            });

        // The editor has no store, so the completion handler is called directly with the product
        // looked up by name.
        if (ApplicationPlatform.IsEditor())
        {
            var iapProduct = InAppPurchasing.GetIAPProductByName(SubscriptionItem.Name);
            PurchaseCompletedHandler(iapProduct);
        }
        else
        {
            InAppPurchasing.PurchaseWithId(SubscriptionItem.Id);
        }

        if (SubscriptionItem != null)
        {
            var iapProduct = InAppPurchasing.GetIAPProductByName(SubscriptionItem.Name);
            if (iapProduct != null)
            {
                Singleton<AnalyticsManager>.Instance.ClickSubscriptionButtonEvent(GetBuyEventParameters(iapProduct));
            }
        }
    }

    public void OnClickTerms()
    {
        Application.OpenURL("https://legal.example/terms");
    }

    public void OnClickPrivacy()
    {
        Application.OpenURL("https://legal.example/privacy");
    }
}
