// Stand-in for EasyMobile's InAppPurchasing: the catalog is data, and billing always answers unpaid unless a test's
// own call (InAppPurchasing.TestPayNext) makes the next purchase pay.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

namespace EasyMobile
{
    public enum IAPProductType { Consumable, NonConsumable, Subscription }

    [Serializable]
    public class IAPProduct
    {
        [SerializeField] string name = "";
        [SerializeField] string id = "";
        [SerializeField] string price = "";
        [SerializeField] IAPProductType type;

        public string Name => name;
        public string Id => id;
        /// <summary>The price written in the catalog, e.g. "1.99".</summary>
        public string Price => price;
        public IAPProductType Type => type;
    }

    /// <summary>
    /// The product catalog, read from Assets/Resources/IAPProducts.json (no file: an empty catalog). Shape:
    /// { "products": [ { "name": "No_ads", "id": "com.example.game.no_ads", "price": "2.99", "type": "NonConsumable" }, ... ] }
    /// "type" is Consumable, NonConsumable or Subscription (Consumable when left out).
    /// </summary>
    internal class IAPProductCatalog : ScriptableObject
    {
        public List<IAPProduct> products = new List<IAPProduct>();
    }

    public static class InAppPurchasing
    {
        public static event Action InitializeSucceeded;
        public static event Action InitializeFailed;
        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct> PurchaseFailed;
        public static event Action RestoreCompleted;
        public static event Action RestoreFailed;

        /// <summary>
        /// For tests only (the host never sets it): the next Purchase/PurchaseWithId completes and, unless the product is
        /// a consumable, the product is owned from then on. It is cleared by that purchase and by an engine reset.
        /// </summary>
        public static bool TestPayNext
        {
            get => EasyMobileRuntime.Current.PayNext;
            set => EasyMobileRuntime.Current.PayNext = value;
        }

        static List<IAPProduct> Catalog => Resources.Load<IAPProductCatalog>("IAPProducts")?.products ?? new List<IAPProduct>();

        /// <summary>Like EasyMobile's runtime, purchasing starts itself on first use; it succeeds on a later frame.</summary>
        static EasyMobileRuntime Store
        {
            get
            {
                var rt = EasyMobileRuntime.Current;
                if (rt.PurchasingState == 0)
                {
                    rt.PurchasingState = 1;
                    rt.Later(() =>
                    {
                        foreach (var p in Catalog) rt.Products[p.Name] = MakeProduct(p);
                        rt.PurchasingState = 2;
                        Debug.Log($"InAppPurchasing: initialized ({rt.Products.Count} products)");
                        InitializeSucceeded?.Invoke();
                    });
                }
                return rt;
            }
        }

        // The store's data for a catalog entry: its catalog price, in US dollars.
        static Product MakeProduct(IAPProduct p)
        {
            decimal.TryParse(p.Price, NumberStyles.Number, CultureInfo.InvariantCulture, out var price);
            var type = p.Type == IAPProductType.NonConsumable ? ProductType.NonConsumable
                : p.Type == IAPProductType.Subscription ? ProductType.Subscription : ProductType.Consumable;
            var metadata = new ProductMetadata("$" + price.ToString("0.00", CultureInfo.InvariantCulture), "USD", price);
            return new Product(new ProductDefinition(p.Id, type), metadata);
        }

        public static bool IsInitialized() => Store.PurchasingState == 2;

        public static void InitializePurchasing() => _ = Store;

        public static IAPProduct GetIAPProductByName(string productName) => Catalog.Find(p => p.Name == productName);

        public static IAPProduct GetIAPProductById(string productId) => Catalog.Find(p => p.Id == productId);

        public static Product GetProduct(string productName) =>
            IsInitialized() && productName != null && Store.Products.TryGetValue(productName, out var p) ? p : null;

        public static ProductMetadata GetProductLocalizedData(string productName) => GetProduct(productName)?.metadata;

        public static bool IsProductOwned(string productName) => productName != null && Store.Owned.Contains(productName);

        public static void Purchase(string productName) => Buy(GetIAPProductByName(productName), productName);

        public static void PurchaseWithId(string productId) => Buy(GetIAPProductById(productId), productId);

        static void Buy(IAPProduct product, string asked)
        {
            var rt = Store;
            bool pay = rt.PayNext && product != null;
            rt.PayNext = false;
            rt.Later(() =>
            {
                if (!pay || rt.PurchasingState != 2)
                {
                    Debug.Log($"InAppPurchasing: purchase of {asked} answered unpaid");
                    PurchaseFailed?.Invoke(product);
                    return;
                }
                if (product.Type != IAPProductType.Consumable) rt.Owned.Add(product.Name);
                if (rt.Products.TryGetValue(product.Name, out var unityProduct))
                {
                    unityProduct.transactionID = "test-" + Guid.NewGuid().ToString("N");
                    unityProduct.receipt = $"{{\"Store\":\"test\",\"TransactionID\":\"{unityProduct.transactionID}\",\"Payload\":\"\"}}";
                }
                Debug.Log($"InAppPurchasing: purchase of {asked} completed (paid by a test)");
                PurchaseCompleted?.Invoke(product);
            });
        }

        public static void RestorePurchases()
        {
            Store.Later(() =>
            {
                Debug.Log("InAppPurchasing: restore found nothing new");
                RestoreCompleted?.Invoke();
            });
        }
    }
}
