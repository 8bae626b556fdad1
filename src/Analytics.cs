/*
 * Parameter structs for analytics events, each turning its fields into a new dictionary keyed by
 * the event's text labels. Callers fill the public fields and call the method that matches the
 * event being sent. BuyEventParams offers separate views for a gold purchase, an in-app store
 * purchase and a click on an offer. Game type enums are converted to text through
 * AnalyticsManager.BattleTypeAnalytics.
 */
using System.Collections.Generic;
using UnityEngine.Purchasing;

public struct BuyEventParams
{
    public BuyType BuyType;
    public string ProductName;
    public double Cost;
    public string Place;
    public Product Product;

    /// <summary>
    /// Cost is cast to int, dropping any fraction, so 49.9 becomes 49; the currency is always
    /// reported as gold.
    /// </summary>
    public Dictionary<string, object> AsBuyDict()
    {
        return new Dictionary<string, object>
        {
            { "type currency", "gold" },
            { "cost", (int)Cost },
            { "item", ProductName }
        };
    }

    /// <summary>
    /// Reads Product from Unity Purchasing, so Product must be set here; the cost is the store's
    /// localized price as a double, and the receipt is passed as given.
    /// </summary>
    public Dictionary<string, object> AsPurchaseDict()
    {
        return new Dictionary<string, object>
        {
            { "id in-app", Product.definition.id },
            { "place", Place },
            { "cost", (double)Product.metadata.localizedPrice },
            { "reciept", Product.receipt }
        };
    }

    /// <summary>
    /// Unlike AsPurchaseDict, this view accepts a null Product and then reports an empty id.
    /// </summary>
    public Dictionary<string, object> AsClickDict()
    {
        return new Dictionary<string, object>
        {
            { "id in-app", Product != null ? Product.definition.id : string.Empty },
            { "place", Place }
        };
    }
}

public struct ChestOpenEventParams
{
    public string Place;
    public string Reward;
    public int Value;

    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "place", Place },
            { "type prize", Reward },
            { "count", Value }
        };
    }
}

public struct DailyGiftEventParams
{
    public int Day;
    public int Claim;
    public bool Skipped;

    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "day", Day },
            { "claim", Claim },
            { "skip next day", Skipped }
        };
    }
}

public struct SupperGiftParams
{
    public int Step;
    public string Type;
    public string Description;

    /// <summary>
    /// This struct builds its dictionary through Reward rather than an AsDict method like the
    /// others.
    /// </summary>
    public Dictionary<string, object> Reward()
    {
        return new Dictionary<string, object>
        {
            { "step", Step },
            { "type", Type },
            { "description", Description }
        };
    }
}

public struct CharacterOfferParams
{
    public string Character;
    public int SessionNumber;

    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "character", Character },
            { "session number", SessionNumber }
        };
    }
}

public struct GameStartEventParams
{
    public string Character;
    public BattleTypeEnum GameType;

    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "character", Character },
            { "type game", AnalyticsManager.BattleTypeAnalytics(GameType) }
        };
    }
}

/// <summary>
/// One game result feeds three views: the exit view without totals or outcome, a tutorial view with
/// only duration, shots and accuracy, and the full view.
/// </summary>
public struct GameEndEventParams
{
    public BattleTypeEnum GameType;
    public string Character;
    public int Duration;
    public int NumberOfShots;
    public float Accuracy;
    public int TotalGames;
    public bool Fatality;
    public bool Win;
    public bool IsExit;

    public Dictionary<string, object> AsExitDict()
    {
        return new Dictionary<string, object>
        {
            { "type game", AnalyticsManager.BattleTypeAnalytics(GameType) },
            { "character", Character },
            { "duration", Duration},
            { "number of shots", NumberOfShots},
            { "accuracy", Accuracy }
        };
    }

    public Dictionary<string, object> AsTutorialDict()
    {
        return new Dictionary<string, object>
        {
            {"duration", Duration},
            {"number of shots", NumberOfShots},
            {"accuracy", Accuracy}
        };
    }

    /// <summary>
    /// Booleans become the text values yes/no and win/lose here, while the other structs pass their
    /// booleans unchanged.
    /// </summary>
    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "type game", AnalyticsManager.BattleTypeAnalytics(GameType) },
            { "character", Character },
            { "duration", Duration},
            { "number of shots", NumberOfShots},
            { "accuracy", Accuracy },
            { "count game end", TotalGames},
            { "fatality", Fatality ? "yes" : "no"},
            { "result game", Win ? "win" : "lose" }
        };
    }
}

public struct ThrowEventParams
{
    public string Player;
    public float Power;
    public float Angle;
    public bool Hit;
    public bool HeadshotHit;
    public float DistanceBetweenPlayers;
    public float HitDistanceFromPlayer;

    /// <summary>
    /// Power, angle and both distances are passed through as floats without rounding.
    /// </summary>
    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "player", Player},
            { "power", Power },
            { "angle", Angle },
            { "hit", Hit},
            { "headshot", HeadshotHit},
            { "distance_between_players", DistanceBetweenPlayers },
            { "distance_from_target", HitDistanceFromPlayer }
        };
    }
}

public struct SecondChanceEventParams
{
    public bool ForGold;
    public bool ForAd;
    public bool TimedOut;
    public int SecondsLeft;

    public Dictionary<string, object> AsDict()
    {
        return new Dictionary<string, object>
        {
            { "for_gold",  ForGold},
            { "for_ad", ForAd },
            { "timed_out", TimedOut },
            { "seconds_left", SecondsLeft }
        };
    }
}
