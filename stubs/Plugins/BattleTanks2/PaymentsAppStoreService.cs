// Stand-in for BattleTanks2's purchase-registration service: it builds the registration requests and hands them to
// HTTPSender. The server is not rebuilt; BaseUrl is a host-name placeholder, so the requests fail and stay queued.
using System.Collections.Generic;
using UnityEngine;

public class PaymentsAppStoreService : MonoBehaviour
{
    static PaymentsAppStoreService _instance;

    public static PaymentsAppStoreService Instance => KeptInstance.Get(ref _instance);

    /// <summary>The purchase server (a setting; the UnityWebRequest stand-in may map it elsewhere).</summary>
    public string BaseUrl = "https://payments.example/";

    public void RegisterUser(string deviceId, string status)
    {
        Post("users/register", new Dictionary<string, string> { { "device_id", deviceId }, { "status", status } }, true);
    }

    /// <summary>replaceQueued: a newer registration of the same kind replaces a queued one (receipts all stay).</summary>
    protected void Post(string path, Dictionary<string, string> args, bool replaceQueued)
    {
        var headers = new Dictionary<string, string> { { "app_version", Application.version } };
        HTTPSender.Instance.Send(new HTTPRequest(BaseUrl + path, headers, args, HTTPRequest.MethodType.POST, 30), replaceQueued, true);
    }
}
