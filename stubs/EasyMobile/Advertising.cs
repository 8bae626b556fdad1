// Stand-in for EasyMobile's Advertising with its AdMob and ironSource clients: ads are always ready, a rewarded or
// interstitial ad "plays" blank and completes on a later frame, banners show and hide; every call is logged.
using System;
using UnityEngine;

namespace EasyMobile
{
    public enum AdLocation { MainMenu, LevelComplete, ItemStore, GameOver, Settings }

    public enum BannerAdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight }

    public class AdMobClientImpl { }

    /// <summary>The ironSource network's events, raised by the blank ads below.</summary>
    public class IronSourceClientImpl
    {
        public event Action OnRewardedVideoAdOpenedEvent;
        public event Action OnRewardedVideoAdClosedEvent;
        public event Action OnRewardedVideoAdEndedEvent;
        public event Action<IronSourcePlacement> OnRewardedVideoAdRewardedEvent;
        public event Action<IronSourceError> OnRewardedVideoAdShowFailedEvent;
        public event Action<bool> OnRewardedVideoAvailabilityChangedEvent;
        public event Action OnInterstitialAdClickedEvent;
        public event Action OnInterstitialAdClosedEvent;
        public event Action<IronSourceError> OnInterstitialAdLoadFailedEvent;
        public event Action OnInterstitialAdReadyEvent;
        public event Action OnInterstitialAdRewardedEvent;
        public event Action<IronSourceError> OnInterstitialAdShowFailedEvent;
        public event Action OnInterstitialAdShowSucceededEvent;
        public event Action OnBannerAdLoadedEvent;
        public event Action<IronSourceError> OnBannerAdLoadedFailedEvent;

        // A rewarded video watched to the end: opened, rewarded, ended, closed.
        internal void PlayRewarded()
        {
            OnRewardedVideoAdOpenedEvent?.Invoke();
            OnRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement("DefaultRewardedVideo", "Reward", 1));
            OnRewardedVideoAdEndedEvent?.Invoke();
            OnRewardedVideoAdClosedEvent?.Invoke();
        }

        // An interstitial shown to the end. The game counts an interstitial as completed on the rewarded-interstitial
        // event, so that is raised before the close.
        internal void PlayInterstitial()
        {
            OnInterstitialAdShowSucceededEvent?.Invoke();
            OnInterstitialAdRewardedEvent?.Invoke();
            OnInterstitialAdClosedEvent?.Invoke();
        }

        internal void BannerLoaded() => OnBannerAdLoadedEvent?.Invoke();
    }

    public static class Advertising
    {
        static readonly AdMobClientImpl _adMob = new AdMobClientImpl();

        public static AdMobClientImpl AdMobClient => _adMob;
        public static IronSourceClientImpl IronSourceClient => EasyMobileRuntime.Current.IronSourceClient;

        public static bool IsRewardedAdReady() => true;
        public static bool IsInterstitialAdReady() => true;

        public static void LoadRewardedAd() => Debug.Log("Advertising: load rewarded ad");
        public static void LoadInterstitialAd() => Debug.Log("Advertising: load interstitial ad");

        public static void ShowRewardedAd()
        {
            Debug.Log("Advertising: rewarded ad plays (blank)");
            var rt = EasyMobileRuntime.Current;
            rt.Later(() =>
            {
                Debug.Log("Advertising: rewarded ad completed");
                rt.IronSourceClient.PlayRewarded();
            });
        }

        public static void ShowInterstitialAd()
        {
            Debug.Log("Advertising: interstitial ad plays (blank)");
            var rt = EasyMobileRuntime.Current;
            rt.Later(() =>
            {
                Debug.Log("Advertising: interstitial ad completed");
                rt.IronSourceClient.PlayInterstitial();
            });
        }

        public static void ShowBannerAd(BannerAdPosition position)
        {
            var rt = EasyMobileRuntime.Current;
            Debug.Log($"Advertising: show banner ({position})");
            if (rt.BannerShown) return;
            rt.BannerShown = true;
            rt.Later(() => { if (rt.BannerShown) rt.IronSourceClient.BannerLoaded(); });
        }

        public static void HideBannerAd()
        {
            Debug.Log("Advertising: hide banner");
            EasyMobileRuntime.Current.BannerShown = false;
        }
    }
}
