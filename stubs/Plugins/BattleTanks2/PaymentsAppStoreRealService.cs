// Stand-in for BattleTanks2's real-money purchase service: registers the device's attribution data and purchase receipts
// with the purchase server through HTTPSender (which fails here and keeps them queued).
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

public class PaymentsAppStoreRealService : PaymentsAppStoreService
{
    static PaymentsAppStoreRealService _instance;

    public static new PaymentsAppStoreRealService Instance => KeptInstance.Get(ref _instance);

    public void ReqisterFacebookData()
    {
        Post("facebook/register", new Dictionary<string, string> { { "device_id", SystemInfo.deviceUniqueIdentifier } }, true);
    }

    public void RegisterAppsflyerData()
    {
        Post("appsflyer/register", new Dictionary<string, string>
        {
            { "device_id", SystemInfo.deviceUniqueIdentifier },
            { "conversion_data", AppsFlyerTrackerCallbacks.ConversionData ?? "" }
        }, true);
    }

    public void ReqisterReceipt(Product product, string place)
    {
        Post("receipts/register", new Dictionary<string, string>
        {
            { "device_id", SystemInfo.deviceUniqueIdentifier },
            { "product_id", product?.definition.id ?? "" },
            { "price", product?.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture) ?? "" },
            { "currency", product?.metadata.isoCurrencyCode ?? "" },
            { "receipt", product?.receipt ?? "" },
            { "place", place ?? "" }
        }, false);
    }
}
