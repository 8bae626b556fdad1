/*
 * Holds the game-wide tuning edited in the inspector, from characters and tournaments to bots,
 * ads, sounds and unlock thresholds, and adds lookup and selection helpers over them. Most
 * character helpers walk the Characters list of the GameSettings reached through
 * Singleton<GameManager>.Instance.Config rather than this instance's own list. They also read the
 * Player and StatisticsManager singletons and CustomPlayerPrefs, so these must be available before
 * the helpers are called. Selection helpers choose among candidates with Shuffle or
 * UnityEngine.Random, and the open/close helpers change the Opened flag on the CharacterData
 * assets themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyMobile;
using UnityEngine;
using UnityEngine.Audio;
using SubjectNerd.Utilities;

/// <summary>
/// Pairs a display name with a sample gift data object; instances are listed in
/// SuperGiftSettings.Types.
/// </summary>
[Serializable]
public class AbstractGiftDataType
{
    public string Name;
    public AbstractGiftData Sample;
}

[Serializable]
public class SuperGiftSettings
{
    [SerializeField]
    public List<AbstractGiftDataType> Types;

    public List<AbstractGiftData> Items;

    public bool IsEnabled = true;
}

[Serializable]
public class OfferCharacterSettigns
{
    public bool IsEnabled = true;
    public int Hours = 24;
}

[Serializable]
[CreateAssetMenu] 
public class GameSettings : ScriptableObject
{
    [Reorderable]
    public List<CharacterData> Characters;
    public List<TournamentConfiguration> Tournaments;

    [MinMaxSlider(1, 30)] public Vector2 DismemberForce;
    [MinMaxSlider(0.1f, 2)] public Vector2 DismemberRotation;
    public GameObject DismemberEffect;
    public AudioClip[] DismemberSound;

    [Header("Game Events")]
    public float ShowFirstGameEventDelay;
    [SerializeField] public List<GameEvent> GameEvents;

    [Header("Super Gifts")]
    public SuperGiftSettings SuperGiftSettings;

    [Header("Offer Character")]
    public OfferCharacterSettigns OfferCharacterSettings;

    [Header("Second Chance")]
    public float SecondChanceTimeout = 7f;
    public float SecondChanceHealthPercent = 0.4f;
    public int SecondChanceGoldPrice = 300;

    [Header("Dismember")]
    public bool DismemberEnabled = true;

    [Header("Skip and claim timer")]
    public float SkipButtonTimeout = 2.5f;

    [Header("End Game")]
    public float DeadEnemyTimeout = 2.5f;
    public int MinWinGold = 600;
    public int MaxWinGold = 700;

    public int MinLoseGold = 200;
    public int MaxLoseGold = 300;
    public int EndGameGoldStep = 10;
    public float ChanceHeadDetach = 15;

    [Header("Ducks")]
    public int GoldPerDuck = 5;
    public int MinMatches = 5;

    [Header("Ragdoll Settings")]
    public float RagdollCalmTime = 2;
    public float RagdollBodyWeight = 1;
    public float MaxImpactForce = 2;
    public float MaxImpactTorque = 10;

    [Header("Tutorial Settings")]
    public float InactivityTutorialTimeout = 20;
    public float InactivityTutorialShowTimeout = 2.5f;

    [Header("Bot Settings")]
    [MinMaxSlider(0, 1)] public Vector2 BotDifficultyStart = Vector2.zero;
    public float BotDifficultyBattleRamp = 0.1f;
    public float BotDifficultyAfterSecondChance = 0.5f;
    public float BotTutorialDifficulty;
    public AnimationCurve[] AimMotions;
    public Vector2 RealBotDifficulty;
    public Vector2 RealBotThinkTime;
    public Vector2 RealBotAimTime;

    [Header("Bug Report")]
    public string BugReportEmail = "bugreport@studio.example";
    public string BugReportSubject = "Bugs Zombies vs Humans";

    [Header("AppInvites")]
    public string ShareName = string.Empty;
    public string ShareTitle = string.Empty;
    public string ShareCaption = string.Empty;
    public string ShareDescription = string.Empty;

    public string AppRequestMessage = "Come play this great game!";

    public string AppInviteAndroidURL = string.Empty;
    public string AppInviteAndroidImage = string.Empty;
    public string AppInviteiOSURL = string.Empty;
    public string AppInviteiOSImage = string.Empty;

    [Header("Notifications")]
    public int DailyGiftMessageHour = 10;
    public int DailyGiftMessageMinute;

    public int DailyMessageHour = 9;
    public int DailyMessageMinute = 45;


    [Header("Sounds")]
    public AudioClip HeadshotSound;

    public AudioClip FatalitySound;
    public AudioClip FinishHimSound;

    public AudioClip ClickSound;

    public AudioClip WinPlayerSound;
    public AudioClip WinPlayerAfterBattleSound;
    public AudioClip WinBotSound;

    public AudioClip LostSound;

    public AudioClip RewardGoldSound;
    public AudioClip RewardCharacterSound;

	public AudioClip PurchaseSound;

    public AudioClip RouletteGoldSound;
    public AudioClip RouletteCharacterSound;

    public AudioClip AchivementSound;

	public AudioClip OpenDaily;
	public AudioClip MoveToNextDayDaily;
	public AudioClip UnlockDaily;

    public AudioClip FailFatalitySound;
    public AudioClip LoseSound;

    public AudioClip Error1Sound;
    public AudioClip Error2Sound;
    public AudioClip RewardSound;
    public AudioClip Wow1Sound;
    public AudioClip Wow2Sound;
    public AudioClip WowSexySound;
    public AudioClip SpendSound;

    [Header("Greeting Settings")] [MinMaxSlider(1, 20)]
    public Vector2 ShowcaseGreetingInterval;

    [Header("Ad Settings")] 
    public int DisabledAdsBattles = 4;
    public int InterstitialAdShowEachN = 1;

    public bool InterstitialAdShowAfterSettings = true;
    public bool InterstitialAdShowAfterGame = true;
    public bool InterstitialAdShowOnlyAfterWin;

    public bool ShowBanner;

    [Header("System Fields")]
    public GameObject[] Popups;

    public AudioMixer AudioMixer;

    public VIPScreens VIPScreens = new VIPScreens();

    [Header("OtherSettings")] public int ShowRateRequestAfterNWins = 2;
    public int OpenDucksWins = 5;
    public int OpenTournamentWins = 10;
    public int OpenMultiplayerWins = 15;
    /// <summary>
    /// Read by IAPShopItem.GiveToPlayer as the number of matches a DoubleGold purchase lasts.
    /// </summary>
    public int DoubleGoldMatches = 99999999;

    [Header("VIP Screen")]
    public bool IsEnabledReturnVIP;
    public bool IsEnabledAppStartVIP;
    public bool IsFailInterstitialVIP;
    public bool IsEnabledFirstSessionVIP;

    [Header("Daily Missions")]
    public bool IsEnabledCollectDailyMissionEvents = true;

    [Header("Amplitude Tracking")]
    public bool IsAmplitudeShowAdsTracking;
    public bool IsAmplitudeBuyItemTracking;

    [Header("Try Character Settings")]
    public bool IsTryCharacterEnabledOnAndroid = true;
    public bool IsTryCharacterEnabledOnIOS;

    /// <summary>
    /// Linear search returning the first event with the given type. A type missing from GameEvents
    /// throws instead of returning null, so every type that is asked for must be configured.
    /// </summary>
    public GameEvent GetGameEventByType(GameEventType gameEventType)
    {
        for (var i = 0; i < GameEvents.Count; i++)
        {
            if (GameEvents[i].Type == gameEventType)
                return GameEvents[i];
        }

        throw new System.Exception("Undefined Game Event type: " + gameEventType);
    }

    /// <summary>
    /// UnityEngine.Random.Range on ints excludes the maximum, and integer division then rounds down
    /// to a multiple of EndGameGoldStep. With 600 and 700, a roll of 653 gives 650, so results run
    /// from 600 to 690 and MaxWinGold itself is never paid. An EndGameGoldStep of 0 throws
    /// DivideByZeroException.
    /// </summary>
    public int GetWinGold()
    {
        int value = UnityEngine.Random.Range(MinWinGold, MaxWinGold);
        value = (value / EndGameGoldStep) * EndGameGoldStep;

        return value;
    }

    /// <summary>
    /// Same rounding as GetWinGold over MinLoseGold and MaxLoseGold: with 200, 300 and a step of
    /// 10, the result is a multiple of 10 from 200 to 290.
    /// </summary>
    public int GetLostGold()
    {
        int value = UnityEngine.Random.Range(MinLoseGold, MaxLoseGold);
        value = (value / EndGameGoldStep) * EndGameGoldStep;

        return value;
    }

    /// <summary>
    /// Candidates are enabled characters whose name differs from the player's current character.
    /// When none remain it falls back to Characters[0], which can be the player's own or a disabled
    /// character. The pick is resolved back through GetCharacter, so with duplicate names the first
    /// entry with that name is returned.
    /// </summary>
    public CharacterData GetBotCharacter()
    {
        string name = Singleton<Player>.Instance.CurrentCharacter.Name;

        List<string> names = new List<string>();
        foreach (CharacterData character in Characters)
        {
            if (character.Enabled && character.Name != name) names.Add(character.Name);
        }

        if (names.Count == 0) return Characters[0];

        return GetCharacter(names[UnityEngine.Random.Range(0, names.Count)]);
    }

    public CharacterData GetRandomCharacter()
    {
        // Ignores Enabled. With an empty list, Random.Range(0, 0) yields 0 and the index throws.
        return Characters[UnityEngine.Random.Range(0, Characters.Count)];
    }

    /// <summary>
    /// Cap on characters flagged IsOpenedByOffer; once this many are flagged,
    /// HasSuggestCharacterForOffer reports false.
    /// </summary>
    private const int LIMIT_OFFERED_CHARACTERS_IN_ONE_MOMENT = 3;

    /// <summary>
    /// True only when a candidate exists and fewer than three characters are flagged
    /// IsOpenedByOffer. For example, two flagged plus one closed non-subscription character gives
    /// true, while three flagged gives false. The candidate check builds and shuffles a list that
    /// is then discarded.
    /// </summary>
    public bool HasSuggestCharacterForOffer()
    {
        var openedByOffer = 0;
        foreach (var character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (character.IsOpenedByOffer)
            {
                openedByOffer++;
            }
        }
        
        return SuggestCharacterForOffer() != null && openedByOffer < LIMIT_OFFERED_CHARACTERS_IN_ONE_MOMENT;
    }

    private const int LIMIT_SUPER_GIFT_CHARACTERS_IN_ONE_MOMENT = 3;
    
    /// <summary>
    /// Same rule as HasSuggestCharacterForOffer, but it counts IsOpenedBySuperGift flags and asks
    /// SuggestCharacterForSuperGift for a candidate.
    /// </summary>
    public bool HasSuggestCharacterForSuperGift()
    {
        var openedBySuperGift = 0;
        foreach (var character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (character.IsOpenedBySuperGift)
            {
                openedBySuperGift++;
            }
        }
        
        return SuggestCharacterForSuperGift() != null && openedBySuperGift < LIMIT_SUPER_GIFT_CHARACTERS_IN_ONE_MOMENT;
    }

    /// <summary>
    /// Candidates are closed characters whose OpenType is not Subscription. Returns the first one
    /// after Shuffle, or null when every such character is open.
    /// </summary>
    public CharacterData SuggestCharacterForOffer()
    {
        var suggestCharacters = new List<CharacterData>();
        foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (!character.Opened && character.OpenType != CharacterOpenType.Subscription) suggestCharacters.Add(character);
        }
        suggestCharacters.Shuffle();
        return suggestCharacters.Count > 0 ? suggestCharacters[0] : null;
    }

    /// <summary>
    /// Draws only from CharactersBySubscription, skipping those already opened by super gift;
    /// returns null when every one of them has been given.
    /// </summary>
    public CharacterData SuggestCharacterForSuperGift()
    {
        var suggestCharacters = new List<CharacterData>();
        //Для команды только которые можно открыть по подписке 
        foreach (CharacterData character in CharactersBySubscription())
        {
            if (!character.IsOpenedBySuperGift) suggestCharacters.Add(character);
        }
        suggestCharacters.Shuffle();
        return suggestCharacters.Count > 0 ? suggestCharacters[0] : null;
    }
    
    /// <summary>
    /// Unlike the other suggestion methods this one involves no shuffle: it returns the first
    /// closed character in list order that can be bought with gold, otherwise the player's current
    /// character.
    /// </summary>
    public CharacterData SuggestCharacter()
    {
        foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (!character.Opened && character.CanBeBoughtWithGold()) return character;
        }
        return Singleton<Player>.Instance.CurrentCharacter;
    }

    /// <summary>
    /// Chooses among opened non-subscription characters. If none is open, it falls back to the
    /// first configured character whatever its state.
    /// </summary>
    public CharacterData SuggestDailyChampionCharacter()
    {
        var suggestCharacters = new List<CharacterData>();
        foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (character.Opened && character.OpenType != CharacterOpenType.Subscription) suggestCharacters.Add(character);
        }
        suggestCharacters.Shuffle();
        return suggestCharacters.Count > 0 ? suggestCharacters[0] : Singleton<GameManager>.Instance.Config.GameSettings.Characters[0];
    }

    /// <summary>
    /// Filters by IsOpenBySubscription in list order and builds a new list on every call.
    /// </summary>
    public List<CharacterData> CharactersBySubscription()
    {
        var characters = new List<CharacterData>();
        foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (character.IsOpenBySubscription()) characters.Add(character);
        }
        return characters;
    }

    /// <summary>
    /// Counts Opened flags across the GameManager's character list, disabled characters included.
    /// </summary>
    public int NumberOpenedCharacters()
    {
        int n = 0;
        foreach (CharacterData character in Singleton<GameManager>.Instance.Config.GameSettings.Characters)
        {
            if (character.Opened) ++n;
        }
        return n;
    }

    /// <summary>
    /// Returns the first character whose name is exactly equal, or null. The search ignores
    /// Enabled.
    /// </summary>
    public CharacterData GetCharacter(string name)
    {
        foreach (CharacterData character in Characters)
        {
            if (character.Name == name) return character;
        }

        return null;
    }

    /// <summary>
    /// A character matches when its Group or its Name equals the argument, so a single character's
    /// name yields a one-item group. Disabled characters are always left out, only_closed also
    /// drops opened ones, and randomized shuffles the result. Example: group A with x opened and y
    /// closed gives [y] when only_closed is true.
    /// </summary>
    public List<CharacterData> GetCharacterGroup(string name, bool only_closed = false, bool randomized = true)
    {
        List<CharacterData> data = new List<CharacterData>();

        foreach (CharacterData character in Characters)
        {
            if (character.Enabled)
            {
                if (character.Group == name || character.Name == name)
                {
                    if (!only_closed || !character.Opened) data.Add(character);
                }
            }
        }

        if (randomized) data.Shuffle();

        return data;
    }

    /// <summary>
    /// Sets Opened on every character, disabled ones included.
    /// </summary>
    public void OpenAllCharacters()
    {
        foreach (CharacterData character in Characters)
        {
            character.Opened = true;
        }
    }

    /// <summary>
    /// Besides closing every character, clears the forced diamond membership flag and sets its
    /// expiry to DateTime.MinValue.
    /// </summary>
    public void CloseAllCharacters()
    {
        foreach (CharacterData character in Characters)
        {
            character.Opened = false;
        }

        Singleton<StatisticsManager>.Instance.IsForceDiamondMembershipSubscribed = false;
        Singleton<StatisticsManager>.Instance.DiamondMembershipExpiredDate = DateTime.MinValue;
    }

    public TournamentConfiguration GetTournament(string name)
    {
        foreach (TournamentConfiguration tournament in Tournaments)
        {
            if (tournament.Name == name) return tournament;
        }

        return null;
    }

    /// <summary>
    /// Looks up the name stored under the SavedTournament key and returns null when no tournament
    /// carries that name.
    /// </summary>
    public TournamentConfiguration GetSavedTournament()
    {
        return GetTournament(CustomPlayerPrefs.GetString("SavedTournament", string.Empty));
    }
}
