// Stand-in for the ironSource SDK's script API: no offerwall is available, calls are logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSource
{
    static readonly IronSource _agent = new IronSource();
    public static IronSource Agent => _agent;

    /// <summary>
    /// Always false, unlike the ironSource SDK, which reports whether an offerwall has loaded;
    /// showOfferwall here only logs instead of opening one.
    /// </summary>
    public bool isOfferwallAvailable() => false;
    public void showOfferwall(string placementName) => Debug.Log("IronSource showOfferwall " + placementName + " (not available)");
    public void validateIntegration() => Debug.Log("IronSource validateIntegration");
}

public class IronSourceConfig
{
    static readonly IronSourceConfig _instance = new IronSourceConfig();
    public static IronSourceConfig Instance => _instance;

    public void setClientSideCallbacks(bool status) => Debug.Log("IronSource setClientSideCallbacks " + status);
}

public static class IronSourceEvents
{
    /// <summary>Raised when the offerwall credits the user; never here, as no offerwall shows.</summary>
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
}

public class IronSourceError
{
    readonly int _code;
    readonly string _description;
    public IronSourceError(int errorCode, string errorDescription) { _code = errorCode; _description = errorDescription; }
    public int getErrorCode() => _code;
    public string getDescription() => _description;
}

public class IronSourcePlacement
{
    readonly string _name, _rewardName;
    readonly int _rewardAmount;
    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount) { _name = placementName; _rewardName = rewardName; _rewardAmount = rewardAmount; }
    public string getPlacementName() => _name;
    public string getRewardName() => _rewardName;
    public int getRewardAmount() => _rewardAmount;
}
