/*
 * Static wrapper over the Easy Mobile Advertising API and its IronSource client for banner,
 * rewarded and interstitial ads. Init registers the banner handlers and the rewarded and
 * interstitial event handlers. The Show methods then store one pending callback, mute audio and
 * request the ad, and the event handlers later unmute and complete that callback. The isLocked,
 * isRewarded and isClosed flags are shared between ShowVideoForReward and the rewarded events, so
 * a reward is delivered whichever of the close and rewarded events arrives first.
 */
using System;
using System.Collections.Generic;
using EasyMobile;
using UnityEngine;

public class GameAdManager
{
    public static bool IsShowedBanner = false;
    private static bool Initialized = false;

    /// <summary>
    /// Persistent count of rewarded ad shows, stored under reward_number and starting at 0.
    /// ShowVideoForReward increments it each time it actually shows an ad.
    /// </summary>
    public static int RewardNumber
    {
        get
        {
            return CustomPlayerPrefs.GetInt("reward_number", 0);
        }
        set
        {
            CustomPlayerPrefs.SetInt("reward_number", value, true);
        }
    }

    static AdMobClientImpl _admobClient = Advertising.AdMobClient;
    /// <summary>
    /// Only one pending callback is kept per ad type, and a newer request overwrites an earlier
    /// one.
    /// </summary>
    static Action<bool> finishedRewardedCallback;
    static Action<bool> finishedInterstitialCallback;
    private static string _currentBannerPlace;

    /// <summary>
    /// isLocked is true from a rewarded show until close, end or completion. isRewarded records a
    /// reward that arrived before close, and isClosed records that close came first.
    /// </summary>
    public static bool isLocked = false;
    public static bool isRewarded = false;
    public static bool isClosed = false;

    public static bool RewardVideoAvailable
    {
        get { return Advertising.IsRewardedAdReady(); }
    }

    public static void InitRewardCallbacks()
    {
        // Close ends the lock and settles the request. If the reward event already fired the ad
        // counts as completed, otherwise as failed.
        Advertising.IronSourceClient.OnRewardedVideoAdClosedEvent += () =>
        {
            isClosed = true;
            isLocked = false;
            if (isRewarded)
            {
                isRewarded = true;
                RewardedAdCompletedHandler();
            }
            else
            {
                RewardedAdFailedHandler();
            }
            Debug.Log("OnRewardedVideoAdClosedEvent");
        };
        Advertising.IronSourceClient.OnRewardedVideoAdEndedEvent += () =>
        {
            isLocked = false;
            Debug.Log("OnRewardedVideoAdEndedEvent");
        };
        Advertising.IronSourceClient.OnRewardedVideoAdOpenedEvent += () =>
        {
            // Opening clears both flags, so the previous ad's state cannot decide this one.
            isClosed = false;
            isRewarded = false;
            Debug.Log("OnRewardedVideoAdOpenedEvent");
        };
        Advertising.IronSourceClient.OnRewardedVideoAdRewardedEvent += (placement) =>
        {
            Debug.Log("OnRewardedVideoAdRewardedEvent: " + placement.getPlacementName() + ", " + placement.getRewardAmount() + ", " + placement.getRewardName() + ", " + placement.GetType());

            // If close already fired, the reward completes the request here; otherwise the flag is
            // left for the close handler. For example, a rewarded event followed by close sets
            // isRewarded true, and the close then calls RewardedAdCompletedHandler.
            if (isClosed)
            {
                RewardedAdCompletedHandler();
            }
            else
            {
                isRewarded = true;
            }
        };

        // Offerwall credits go straight to the player's gold through OfferwallAdCreditedEvent.
        IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;

        Advertising.IronSourceClient.OnRewardedVideoAdShowFailedEvent += (error) =>
        {
            Debug.Log("OnRewardedVideoAdShowFailedEvent: " + error.getErrorCode() + ", " + error.getDescription());
        };
        Advertising.IronSourceClient.OnRewardedVideoAvailabilityChangedEvent += (flag) =>
        {
            Debug.Log("OnRewardedVideoAvailabilityChangedEvent: flag: " + flag);
        };
        Advertising.IronSourceClient.OnRewardedVideoAdShowFailedEvent += (error) =>
        {
            Debug.Log("OnRewardedVideoAdShowFailedEvent: " + error.getErrorCode() + ", " + error.getDescription());
        };
    }

    public static void InitInterstitialCallbacks()
    {
        Advertising.IronSourceClient.OnInterstitialAdClickedEvent += () =>
        {
            Debug.Log("OnInterstitialAdClickedEvent");
        };
        Advertising.IronSourceClient.OnInterstitialAdClosedEvent += () =>
        {
            Debug.Log("OnInterstitialAdClosedEvent");

            // Audio is restored on close and on show failure, undoing the MuteGame call from
            // ShowInterstitial.
            UnmuteGame();
        };
        Advertising.IronSourceClient.OnInterstitialAdLoadFailedEvent += (error) =>
        {
            Debug.Log("OnInterstitialAdLoadFailedEvent: " + error.getErrorCode() + ", " + error.getDescription());
        };
        Advertising.IronSourceClient.OnInterstitialAdReadyEvent += () =>
        {
            Debug.Log("OnInterstitialAdReadyEvent");
        };
        Advertising.IronSourceClient.OnInterstitialAdRewardedEvent += () =>
        {
            Debug.Log("OnInterstitialAdRewardedEvent");
            // Only this event reports success to the interstitial callback.
            InterstitialAdCompletedHandler();
        };
        Advertising.IronSourceClient.OnInterstitialAdShowFailedEvent += (error) =>
        {
            Debug.Log("OnInterstitialAdShowFailedEvent: " + error.getErrorCode() + ", " + error.getDescription());
            UnmuteGame();
        };
        Advertising.IronSourceClient.OnInterstitialAdShowSucceededEvent += () =>
        {
            Debug.Log("OnInterstitialAdShowSucceededEvent");
        };
    }
    public static void Init()
    {
        if(Initialized)
            Debug.LogWarning("Tried to Init ads second time");

        // Client-side callbacks are turned on before any handlers are attached.
        IronSourceConfig.Instance.setClientSideCallbacks(true);

        // The (object, EventArgs) overloads of BannerAdLoaded and BannerAdFailed are the ones
        // subscribed here.
        Advertising.IronSourceClient.OnBannerAdLoadedEvent += BannerAdLoaded;
        Advertising.IronSourceClient.OnBannerAdLoadedFailedEvent += BannerAdFailed;

        InitRewardCallbacks();
        InitInterstitialCallbacks();
    }
    public static void ShowBanner(string place = "battle")
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // IsShowedBanner and the BannersWatched counter change when the banner is requested,
            // before any load result arrives. With no network nothing changes.
            IsShowedBanner = true;
            _currentBannerPlace = place;
            Singleton<StatisticsManager>.Instance.BannersWatched++;
            Advertising.ShowBannerAd(BannerAdPosition.Bottom);
        }
    }

    public static void RemoveBanner()
    {
        Advertising.HideBannerAd();
        IsShowedBanner = false;
    }
    
    public static void MuteGame()
    {
        AudioListener.volume = 0f;
    }

    public static void UnmuteGame()
    {
        AudioListener.volume = 1f;
    }

    public static bool IsRewardedAdReady()
    {
        return Advertising.IsRewardedAdReady();
    }

    public static void PreloadVideos()
    {
        PreloadReward();
    }
    public static void PreloadInterstitial()
    {
        Advertising.LoadInterstitialAd();
    }
    public static void PreloadReward()
    {
        Advertising.LoadRewardedAd();
    }


    public static bool IsAdReady()
    {
        bool rewardedIsReady = Advertising.IsRewardedAdReady();
        bool interstitialIsReady = Advertising.IsInterstitialAdReady();
        return rewardedIsReady || interstitialIsReady;
    }

    public static void ShowVideoForReward(Action<bool> callback, AdLocation location, string screen = "", Action<bool> onCancelFailWindowCallback = null)
    {
        // While a rewarded ad is in progress the request is dropped and the callback is not
        // called.
        if (isLocked)
        {
            return;
        }
        if (Advertising.IsRewardedAdReady() && Application.internetReachability != NetworkReachability.NotReachable)
        {
            isLocked = true;

            // A null callback keeps any callback stored earlier.
            if (callback != null)
            {
                finishedRewardedCallback = callback;
            }

            RewardNumber++;

            // Muting happens before the show, and the completed and failed handlers unmute.
            MuteGame();

            Singleton<StatisticsManager>.Instance.IsShowedReward = true;
            Singleton<AnalyticsManager>.Instance.AdShowEvent("rewarded", screen);

            Advertising.ShowRewardedAd();
        }
        else
        {
            Singleton<AnalyticsManager>.Instance.AdUnavailableEvent("reward", screen);
            // When no ad is ready or there is no network, the player sees a localized error whose
            // dismiss action is onCancelFailWindowCallback, and the callback gets false
            // immediately.
            Singleton<GameManager>.Instance.ShowError(("Sorry no ads").Localized(), ("Reward ad is not available now").Localized(), true, onCancelFailWindowCallback);
            if (callback != null) callback(false);
        }
    }

    public static void ShowInterstitial(Action<bool> callback, AdLocation location, string screen = "")
    {
        if (Advertising.IsInterstitialAdReady())
        {
            if (callback != null)
            {
                finishedInterstitialCallback = callback;
            }

            MuteGame();

            Singleton<AnalyticsManager>.Instance.AdShowEvent("interstitial", screen);
            
            // Marks the last shown ad as not rewarded, the counterpart of ShowVideoForReward
            // setting it true.
            Singleton<StatisticsManager>.Instance.IsShowedReward = false;

            Advertising.ShowInterstitialAd();
        }
        else
        {
            Singleton<AnalyticsManager>.Instance.AdUnavailableEvent("interstitial", screen);

            // The membership popup is offered only on a device, with network, and when the
            // settings flag IsFailInterstitialVIP is on.
            if (!ApplicationPlatform.IsEditor() && Application.internetReachability != NetworkReachability.NotReachable &&
                GameManager.Instance.Config.GameSettings.IsFailInterstitialVIP)
            {
                GameManager.Instance.ShowDiamondMembershipSubscriptionPopup("fail interstitial", false);
            }

            if (callback != null) callback(false);
        }
    }

    private static void BannerAdLoaded(object sender, EventArgs args)
    {
        IsShowedBanner = true;
        Singleton<AnalyticsManager>.Instance.AdShowEvent("banner", _currentBannerPlace);
    }

    private static void BannerAdFailed(object sender, EventArgs args)
    {
        Singleton<AnalyticsManager>.Instance.AdUnavailableEvent("banner", _currentBannerPlace);
    }

    private static void InterstitialAdCompletedHandler()
    {
        UnmuteGame();

        Singleton<StatisticsManager>.Instance.InterstitialWatched++;

        if (finishedInterstitialCallback != null)
        {
            finishedInterstitialCallback(true);
            // The callback is cleared after use, so a later event cannot call it again.
            finishedInterstitialCallback = null;
        }
    }

    private static void RewardedAdCompletedHandler()
    {
        isLocked = false;
        UnmuteGame();

        if (finishedRewardedCallback != null)
        {
            finishedRewardedCallback(true);
            finishedRewardedCallback = null;
        }
        Singleton<StatisticsManager>.Instance.RewardsReceived++;
    }

    private static void RewardedAdFailedHandler()
    {
        Debug.Log("OnRewardedVideoAdSkipped");
        isLocked = false;
        UnmuteGame();

        if (finishedRewardedCallback != null) finishedRewardedCallback(false);
    }

    private static void BannerAdLoaded()
    {
        IsShowedBanner = true;
        Singleton<AnalyticsManager>.Instance.AdShowEvent("banner", _currentBannerPlace);
        // If a main menu screen is present, the loaded banner is hidden straight away.
        if (UnityEngine.Object.FindObjectOfType<MainMenuScreen>() != null)
        {
            RemoveBanner();
        }
    }

    private static void BannerAdFailed(IronSourceError error)
    {
        Singleton<AnalyticsManager>.Instance.AdUnavailableEvent("banner", _currentBannerPlace);
    }

    public static void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
        // Credits are read from the dictionary's credits entry and converted with Convert.ToInt32
        // before being added as gold.
        Debug.Log("I got OfferwallAdCreditedEvent, current credits = " + dict["credits"] + " totalCredits = " + dict["totalCredits"]);
        Player.Instance.AddGold(Convert.ToInt32(dict["credits"]), false);
    }
}
