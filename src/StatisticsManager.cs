/*
 * Exposes player counters, shot statistics, ad and purchase flags and membership dates as
 * properties that read and write PlayerPrefs through CustomPlayerPrefs on every access, so the
 * object itself holds no copy. The derived properties (accuracy, win percentage, first launch,
 * membership checks) are computed from those stored values on each read.
 * UpdateDiamondMembershipExpiredDate and Restore copy the store's ownership state into the flags.
 * ResetStatistics deletes every key listed in Keys. The instance comes from Singleton, found or
 * created on the first read of Instance.
 */
using System;
using EasyMobile;

/// <summary>
/// Player statistics and purchase flags. Each value is kept in the prefs under its own member
/// name; CurrentSessionMatchesCount lives only for the session.
/// </summary>
public class StatisticsManager : Singleton<StatisticsManager>
{
    /// <summary>
    /// These are the keys ResetStatistics deletes. A new stored property has to be added here, or a
    /// reset leaves its value behind.
    /// </summary>
    private static readonly string[] Keys =
    {
        nameof(MatchesCount), nameof(WinsCount), nameof(OldWinsCount), nameof(LosesCount), nameof(TotalSessionCount),
        nameof(HeadshotsCount), nameof(BodyshotsCount), nameof(MissesCount), nameof(SplashDamageCount), nameof(FatalitiesCount),
        nameof(ChestsOpened), nameof(BannersWatched), nameof(InterstitialWatched), nameof(RewardsReceived),
        nameof(WinStreakNumber), nameof(TournamentLevel), nameof(SuperGiftStepNumber), nameof(CohortTestingDebugValue),
        nameof(TotalDamageApplied),
        nameof(AdsRemoved), nameof(IsNoAdsPurchased), nameof(IsShowedReward), nameof(TutorialStarted),
        nameof(IsDucksButtonPressed), nameof(IsTournamentButtonPressed), nameof(IsMultiplayerButtonPressed),
        nameof(IsForceDiamondMembershipSubscribed), nameof(DiamondMembershipExpiredDate), nameof(ClaimCoinsDiamondMembershipDateTime)
    };

    // Matches
    public int MatchesCount { get { return CustomPlayerPrefs.GetInt(nameof(MatchesCount)); } set { CustomPlayerPrefs.SetInt(nameof(MatchesCount), value); } }
    /// <summary>
    /// The counters call the setters without saveNow, so an increment reaches disk only at the next
    /// PlayerPrefs.Save.
    /// </summary>
    public int WinsCount { get { return CustomPlayerPrefs.GetInt(nameof(WinsCount)); } set { CustomPlayerPrefs.SetInt(nameof(WinsCount), value); } }
    public int OldWinsCount { get { return CustomPlayerPrefs.GetInt(nameof(OldWinsCount)); } set { CustomPlayerPrefs.SetInt(nameof(OldWinsCount), value); } }
    public int LosesCount { get { return CustomPlayerPrefs.GetInt(nameof(LosesCount)); } set { CustomPlayerPrefs.SetInt(nameof(LosesCount), value); } }
    public int TotalSessionCount { get { return CustomPlayerPrefs.GetInt(nameof(TotalSessionCount)); } set { CustomPlayerPrefs.SetInt(nameof(TotalSessionCount), value); } }
    /// <summary>
    /// This plain auto-property is held in memory, so it starts at 0 with each new instance and
    /// ResetStatistics zeroes it directly.
    /// </summary>
    public int CurrentSessionMatchesCount { get; set; }
    public int WinStreakNumber { get { return CustomPlayerPrefs.GetInt(nameof(WinStreakNumber)); } set { CustomPlayerPrefs.SetInt(nameof(WinStreakNumber), value); } }
    public int TournamentLevel { get { return CustomPlayerPrefs.GetInt(nameof(TournamentLevel)); } set { CustomPlayerPrefs.SetInt(nameof(TournamentLevel), value); } }

    // Shots
    public int HeadshotsCount { get { return CustomPlayerPrefs.GetInt(nameof(HeadshotsCount)); } set { CustomPlayerPrefs.SetInt(nameof(HeadshotsCount), value); } }
    public int BodyshotsCount { get { return CustomPlayerPrefs.GetInt(nameof(BodyshotsCount)); } set { CustomPlayerPrefs.SetInt(nameof(BodyshotsCount), value); } }
    public int MissesCount { get { return CustomPlayerPrefs.GetInt(nameof(MissesCount)); } set { CustomPlayerPrefs.SetInt(nameof(MissesCount), value); } }
    public int SplashDamageCount { get { return CustomPlayerPrefs.GetInt(nameof(SplashDamageCount)); } set { CustomPlayerPrefs.SetInt(nameof(SplashDamageCount), value); } }
    public int FatalitiesCount { get { return CustomPlayerPrefs.GetInt(nameof(FatalitiesCount)); } set { CustomPlayerPrefs.SetInt(nameof(FatalitiesCount), value); } }
    /// <summary>
    /// This is the one statistic stored as a float; it reads 0 until first set.
    /// </summary>
    public float TotalDamageApplied { get { return CustomPlayerPrefs.GetFloat(nameof(TotalDamageApplied)); } set { CustomPlayerPrefs.SetFloat(nameof(TotalDamageApplied), value); } }

    // Menu and ads
    public int ChestsOpened { get { return CustomPlayerPrefs.GetInt(nameof(ChestsOpened)); } set { CustomPlayerPrefs.SetInt(nameof(ChestsOpened), value); } }
    public int BannersWatched { get { return CustomPlayerPrefs.GetInt(nameof(BannersWatched)); } set { CustomPlayerPrefs.SetInt(nameof(BannersWatched), value); } }
    public int InterstitialWatched { get { return CustomPlayerPrefs.GetInt(nameof(InterstitialWatched)); } set { CustomPlayerPrefs.SetInt(nameof(InterstitialWatched), value); } }
    public int RewardsReceived { get { return CustomPlayerPrefs.GetInt(nameof(RewardsReceived)); } set { CustomPlayerPrefs.SetInt(nameof(RewardsReceived), value); } }
    public int SuperGiftStepNumber { get { return CustomPlayerPrefs.GetInt(nameof(SuperGiftStepNumber)); } set { CustomPlayerPrefs.SetInt(nameof(SuperGiftStepNumber), value); } }
    public int CohortTestingDebugValue { get { return CustomPlayerPrefs.GetInt(nameof(CohortTestingDebugValue)); } set { CustomPlayerPrefs.SetInt(nameof(CohortTestingDebugValue), value); } }

    /// <summary>
    /// The purchase, tutorial and membership setters pass saveNow, so each write flushes all prefs
    /// at once. IsShowedReward and the button flags do not flush.
    /// </summary>
    public bool AdsRemoved { get { return CustomPlayerPrefs.GetBool(nameof(AdsRemoved)); } set { CustomPlayerPrefs.SetBool(nameof(AdsRemoved), value, true); } }
    public bool IsNoAdsPurchased { get { return CustomPlayerPrefs.GetBool(nameof(IsNoAdsPurchased)); } set { CustomPlayerPrefs.SetBool(nameof(IsNoAdsPurchased), value, true); } }
    public bool IsShowedReward { get { return CustomPlayerPrefs.GetBool(nameof(IsShowedReward)); } set { CustomPlayerPrefs.SetBool(nameof(IsShowedReward), value); } }
    public bool TutorialStarted { get { return CustomPlayerPrefs.GetBool(nameof(TutorialStarted)); } set { CustomPlayerPrefs.SetBool(nameof(TutorialStarted), value, true); } }
    public bool IsDucksButtonPressed { get { return CustomPlayerPrefs.GetBool(nameof(IsDucksButtonPressed)); } set { CustomPlayerPrefs.SetBool(nameof(IsDucksButtonPressed), value); } }
    public bool IsTournamentButtonPressed { get { return CustomPlayerPrefs.GetBool(nameof(IsTournamentButtonPressed)); } set { CustomPlayerPrefs.SetBool(nameof(IsTournamentButtonPressed), value); } }
    public bool IsMultiplayerButtonPressed { get { return CustomPlayerPrefs.GetBool(nameof(IsMultiplayerButtonPressed)); } set { CustomPlayerPrefs.SetBool(nameof(IsMultiplayerButtonPressed), value); } }

    // Diamond membership
    public bool IsForceDiamondMembershipSubscribed { get { return CustomPlayerPrefs.GetBool(nameof(IsForceDiamondMembershipSubscribed)); } set { CustomPlayerPrefs.SetBool(nameof(IsForceDiamondMembershipSubscribed), value, true); } }
    /// <summary>
    /// With no stored date, the getter returns DateTime.MinValue, so the membership reads as
    /// expired unless IsForceDiamondMembershipSubscribed is set.
    /// </summary>
    public DateTime DiamondMembershipExpiredDate { get { return CustomPlayerPrefs.GetDateTime(nameof(DiamondMembershipExpiredDate), DateTime.MinValue); } set { CustomPlayerPrefs.SetDateTime(nameof(DiamondMembershipExpiredDate), value, true); } }
    public DateTime ClaimCoinsDiamondMembershipDateTime { get { return CustomPlayerPrefs.GetDateTime(nameof(ClaimCoinsDiamondMembershipDateTime), DateTime.MinValue); } set { CustomPlayerPrefs.SetDateTime(nameof(ClaimCoinsDiamondMembershipDateTime), value, true); } }

    /// <summary>
    /// Hits (head and body) as a percentage of the player's shots, e.g. 3 hits and 1 miss give 75.
    /// </summary>
    public float Accuracy
    {
        get
        {
            int hits = HeadshotsCount + BodyshotsCount;
            int shots = hits + MissesCount;
            // Multiplying by 100f makes the division floating-point, so it does not truncate; e.g.
            // 1 headshot and 3 misses give 25. With no shots, the result is 0 instead of a
            // division by zero.
            return shots > 0 ? hits * 100f / shots : 0f;
        }
    }

    /// <summary>
    /// Wins as a percentage of finished matches, e.g. 3 wins in 4 matches give 75.
    /// </summary>
    public float WinPercentage
    {
        get
        {
            int matches = MatchesCount;
            // With no matches, the result is 0 instead of a division by zero.
            return matches > 0 ? WinsCount * 100f / matches : 0f;
        }
    }

    /// <summary>
    /// GameManager counts the session before it asks, so the first launch reads a count of 1.
    /// </summary>
    public bool LaunchedFirstTime
    {
        // A count of 0, when the session has not been counted yet, also reads as a first launch.
        get { return TotalSessionCount <= 1; }
    }

    public bool IsDiamondMembershipSubscribed
    {
        // Either the forced flag or an expiry later than local now is enough for membership.
        get { return IsForceDiamondMembershipSubscribed || DiamondMembershipExpiredDate > DateTime.Now; }
    }

    /// <summary>
    /// True when there are no membership coins to claim now: not a member, or already claimed
    /// today.
    /// </summary>
    public bool IsClaimCoinsByDiamondMembership
    {
        // The claim time is compared with midnight today, so a claim made at 23:00 yesterday is
        // earlier than Today and makes coins claimable again.
        get { return !IsDiamondMembershipSubscribed || ClaimCoinsDiamondMembershipDateTime >= DateTime.Today; }
    }

    /// <summary>
    /// An owned subscription keeps the membership at least a day ahead of now; one that is not
    /// owned leaves the date as it is. Members play without ads.
    /// </summary>
    public void UpdateDiamondMembershipExpiredDate()
    {
        // Without an initialized store, ownership is not checked and the date stays as stored, but
        // the ads flag below is still set from that stored date.
        if (InAppPurchasing.IsInitialized())
        {
            var config = Singleton<GameManager>.Instance.Config;
            if (config != null && config.Shop != null && config.Shop.SubscriptionItems != null)
            {
                foreach (SubscriptionItem item in config.Shop.SubscriptionItems)
                {
                    // The expiry only moves forward; e.g. a stored expiry three days ahead stays,
                    // because now plus one day is earlier.
                    DateTime expires = DateTime.Now.AddDays(1);
                    if (InAppPurchasing.IsProductOwned(item.Name) && expires > DiamondMembershipExpiredDate)
                    {
                        DiamondMembershipExpiredDate = expires;
                    }
                }
            }
        }

        // This only ever sets AdsRemoved to true; a lapsed membership leaves it as it was.
        if (IsDiamondMembershipSubscribed)
        {
            AdsRemoved = true;
        }
    }

    /// <summary>
    /// Sets the no-ads and membership state again from the owned products; it never clears them.
    /// </summary>
    public void Restore()
    {
        // Both flags save immediately through their setters, so a restored purchase is flushed at
        // once.
        if (InAppPurchasing.IsProductOwned("No_ads"))
        {
            AdsRemoved = true;
            IsNoAdsPurchased = true;
        }

        // The membership is refreshed the same way at startup and on restore, and a member also
        // gets AdsRemoved.
        UpdateDiamondMembershipExpiredDate();
    }

    public void ResetStatistics()
    {
        foreach (string key in Keys)
        {
            // After deletion, each property returns its getter's default on the next read: 0,
            // false or DateTime.MinValue.
            CustomPlayerPrefs.DeleteKey(key);
        }
        CurrentSessionMatchesCount = 0;
        // DeleteKey does not flush, so this save writes all the deletions to disk at once.
        CustomPlayerPrefs.Save();
    }
}
