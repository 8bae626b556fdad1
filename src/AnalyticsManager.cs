/*
 * Reports game, ad, purchase, tutorial and daily-mission activity to Amplitude, and some of it to
 * AppsFlyer, usually by turning a parameter object into a dictionary through its As...Dict method
 * and logging it under one of the event-name constants below. SetPlayerInfo pushes user properties
 * read from StatisticsManager and RSManager. Flags in GameManager's config decide whether some
 * events are logged. ScreenChange keeps the current screen and the time it was entered across
 * calls, so it can report how long each screen was shown. ThrowInfo holds the tallies for one
 * throw and is reset through Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Purchasing;

public class AnalyticsManager : Singleton<AnalyticsManager>
{

	#region Amplitude Events

	public const string FIRSTSTART_APP = "Launch first time";
	public const string START_APP = "Start app";
	public const string CLOSE_APP = "Close app";

	public const string GAME_START_EVENT = "Start game";
	public const string GAME_EXIT_EVENT = "Exit game";
	public const string GAME_END_EVENT = "End game";
	/// <summary>
	/// Format string whose {0} is meant to be filled by string.Format before use.
	/// </summary>
	public const string GAMES_FINISHED_COUNT_EVENT = "Finish Battle {0}";
	public const string OPEN_CHEST_EVENT = "Open Chest";
	public const string OPEN_DAILY_BONUS_EVENT = "Open Daily bonus";

	public const string AD_SHOW = "Show ads";
	public const string AD_UNAVAILABLE = "Unavailable ads";

	public const string PUSH_NOTIFICATION_STATUS = "Push";

	/// <summary>
	/// TutorialStartedEvent fills {0} with the step, so step 2 gives "Start tutorial step 2";
	/// TUTORIAL_FINISHED is filled the same way.
	/// </summary>
	public const string TUTORIAL_STARTED = "Start tutorial step {0}";
	public const string TUTORIAL_FINISHED = "End tutorial step {0}";

	public const string SUBSCRIPTION_EVENT = "Subscription";
	public const string SUBSCRIPTION_TRIAL_EVENT = "Subscription trial";
	public const string BUY_EVENT = "Buy";
	public const string BUY_RECHECK_EVENT = "Buy Recheck";
	public const string PURCHASE_EVENT = "Purchase";
	public const string SHOW_VIP_SCREEN_EVENT = "Show VIP screen";
	public const string CLICK_SUBSCRIPTION_BUTTON_EVENT = "Click Subscription Button";
	public const string NOTIFICATION_OPEN_EVENT = "Open Push";
	
	public const string RATE_APP_EVENT = "Show rating app";

	public const string SHOW_CHARACTER_OFFER = "Show Character Offer";
	public const string REWARD_CHARACTER_OFFER = "Reward Character Offer";
	public const string SHOW_SUPER_GIFT = "Show Super Gift";
	public const string REWARD_SUPER_GIFT = "Reward Super Gift";

	public const string DAILY_MISSION_GROUP_STARTED = "Daily Mission Group Started";
	public const string DAILY_MISSION_GROUP_CLAIMED = "Daily Mission Group Claimed";
	public const string DAILY_QUEST_STARTED = "Daily Quest Started";
	public const string DAILY_QUEST_CLAIMED = "Daily Quest Claimed";
	#endregion


	/// <summary>
	/// Time the current screen was entered. It only means something once current_screen is
	/// non-empty; before that it is the default DateTime.
	/// </summary>
	DateTime change_time;
	/// <summary>
	/// An empty value marks "no screen recorded yet", and ScreenChange uses that to skip the
	/// duration report on its first real switch.
	/// </summary>
	string current_screen = string.Empty;

	/// <summary>
	/// Maps a battle type to its analytics label. Tutorial and every type not listed, such as
	/// Battle, fall through to "classic".
	/// </summary>
	public static string BattleTypeAnalytics( BattleTypeEnum game_type )
	{
		switch ( game_type )
		{
			case BattleTypeEnum.Ducks:
				return "ducks";
			case BattleTypeEnum.OnlinePVP:
				return "online PVP";
			case BattleTypeEnum.Tournament:
				return "tournament";
			case BattleTypeEnum.Tutorial:
				return "classic";
			default:
				return "classic";
		}
	}

	/// <summary>
	/// The device ID becomes the Amplitude user ID. "show Video" is the sum of rewarded and
	/// interstitial views, so 3 rewards and 4 interstitials report 7. The VIP first-start bool is
	/// sent as "On" or "Off".
	/// </summary>
	public void SetPlayerInfo()
	{
		Amplitude.Instance.setUserId( Singleton<GameManager>.Instance.DeviceID );

		Amplitude.Instance.setUserProperty( "count game end", Singleton<StatisticsManager>.Instance.MatchesCount);

		Amplitude.Instance.setUserProperty( "show Reward", Singleton<StatisticsManager>.Instance.RewardsReceived );
		Amplitude.Instance.setUserProperty( "show Iterstitial", Singleton<StatisticsManager>.Instance.InterstitialWatched );
		Amplitude.Instance.setUserProperty( "show Video", Singleton<StatisticsManager>.Instance.RewardsReceived + Singleton<StatisticsManager>.Instance.InterstitialWatched );
		Amplitude.Instance.setUserProperty( "show Banner", Singleton<StatisticsManager>.Instance.BannersWatched );

		Amplitude.Instance.setUserProperty( "win percentage", Singleton<StatisticsManager>.Instance.WinPercentage );
		Amplitude.Instance.setUserProperty( "accuracy percentage", Singleton<StatisticsManager>.Instance.Accuracy );

		Amplitude.Instance.setUserProperty( "VIP screen first start", Singleton<RSManager>.Instance.VIPScreenFirstStart ? "On" : "Off" );
		Amplitude.Instance.setUserProperty( "VIP screen type", Singleton<RSManager>.Instance.VIPScreenType);

		DateTime date_now = DateTime.Now;
		// With FirstFullWeek and Monday as first day, days before the year's first full
		// Monday-to-Sunday week are counted in the last week of the previous year. For example,
		// January 1 on a Wednesday gives week 52 or 53, not 1.
		int week = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date_now, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
		Debug.Log(week);

		// Amplitude's setOnce only writes a property that is not already set, so the cohort day,
		// week and month keep the values from the first call and later calls leave them alone.
		Amplitude.Instance.setOnceUserProperty("cohort_day", date_now.DayOfYear);
		Amplitude.Instance.setOnceUserProperty("cohort_week", week);
		Amplitude.Instance.setOnceUserProperty( "cohort_month", date_now.Month );
	}

	/// <summary>
	/// Sends a purchase to AppsFlyer with its product name, place, cost as text and the store
	/// product's ISO currency code.
	/// </summary>
	public void AppsFlyerEvent( string eventName,BuyEventParams buy_params )
	{
		Dictionary<string, string> param = new Dictionary<string, string>
        {
            { "af_content_id", buy_params.ProductName },
			{ "af_content_type", buy_params.Place},
			{ "af_revenue", buy_params.Cost.ToString()},
			{ "af_currency" , buy_params.Product.metadata.isoCurrencyCode}
        };

        AppsFlyer.trackRichEvent( eventName, param );
	}

	public void FirstStartEvent()
	{
		Amplitude.Instance.logEvent( FIRSTSTART_APP );
	}
	
	public void StartAppEvent()
	{
		Amplitude.Instance.logEvent( START_APP );
	}

	public void CloseAppEvent()
	{
		Amplitude.Instance.logEvent( CLOSE_APP );
	}

	public void GameStartEvent( GameStartEventParams start_game_params )
	{
		Dictionary<string, object> dict = start_game_params.AsDict();
		Amplitude.Instance.logEvent( GAME_START_EVENT, dict );
	}

	/// <summary>
	/// An exit switches both the event name and the payload to the exit variant, so an exit is
	/// logged as "Exit game" and never as "End game".
	/// </summary>
	public void GameEndEvent( GameEndEventParams end_game_params )
	{
		string eventName = GAME_END_EVENT;
		Dictionary<string, object> dict = end_game_params.AsDict();
		if ( end_game_params.IsExit )
		{
			eventName = GAME_EXIT_EVENT;
			dict = end_game_params.AsExitDict();
		}

		Amplitude.Instance.logEvent( eventName, dict );
		if (end_game_params.GameType == BattleTypeEnum.Battle)
		{
			// Only writes a debug log at the 5th, 10th, 15th and 20th match; nothing extra is sent
			// to Amplitude here.
			if(Singleton<StatisticsManager>.Instance.MatchesCount == 5 || Singleton<StatisticsManager>.Instance.MatchesCount == 10 || Singleton<StatisticsManager>.Instance.MatchesCount == 15 || Singleton<StatisticsManager>.Instance.MatchesCount == 20)
			{
				Debug.Log("End game " + Singleton<StatisticsManager>.Instance.MatchesCount);
			}
		}
	}

	public void GamesFinishedEvent( int count )
	{
	}

	/// <summary>
	/// Logs the group event unconditionally, then one started event per mission in the tier. Each
	/// of those per-mission calls checks the config flag on its own, so with the flag off only the
	/// group event goes out.
	/// </summary>
	public void OnDailyMissionsStarted(int Number, DailyMissionsTier tier)
	{
		Amplitude.Instance.logEvent(DAILY_MISSION_GROUP_STARTED, new Dictionary<string, object>() {
			{ "Number", Number },
			{ "NumberMissionsInPack", tier.NumberMissionsInPack },
			{ "GoldRewards", tier.GoldRewards },
			{ "MinGameEnds", tier.MinGameEnds },
			{ "MaxGameEnds", tier.MaxGameEnds },
		});

		foreach (DailyMission dailyMission in tier.DailyMissions)
		{
			OnDailyMissionStarted(Number, tier, dailyMission);
		}
	}

	/// <summary>
	/// Unlike the started variant, this does not loop over the missions. Per-mission claim events
	/// must be sent separately through OnDailyMissionClaimed. MatchesCount is read at call time
	/// from PlayerRewardManager.
	/// </summary>
	public void OnDailyMissionsClaimed(int Number, DailyMissionsTier tier)
	{
		Amplitude.Instance.logEvent(DAILY_MISSION_GROUP_CLAIMED, new Dictionary<string, object>() {
			{ "Number", Number },
			{ "NumberMissionsInPack", tier.NumberMissionsInPack },
			{ "GoldRewards", tier.GoldRewards },
			{ "MinGameEnds", tier.MinGameEnds },
			{ "MaxGameEnds", tier.MaxGameEnds },
			{ "MatchesCount", Singleton<PlayerRewardManager>.Instance.DailyMatchesCount },
		});
	}

	public void OnDailyMissionStarted(int Number, DailyMissionsTier tier, DailyMission dailyMission)
	{
		// Per-mission events are sent only when the config enables collecting daily mission
		// events. The group-level events above are not gated by this flag.
		if(!Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledCollectDailyMissionEvents)
		{
			return;
		}

		Amplitude.Instance.logEvent(DAILY_QUEST_STARTED, new Dictionary<string, object>() {
			{ "Number", Number },
			{ "NumberMissionsInPack", tier.NumberMissionsInPack },
			{ "GoldRewards", tier.GoldRewards },
			{ "MinGameEnds", tier.MinGameEnds },
			{ "MaxGameEnds", tier.MaxGameEnds },
			{ "Name", dailyMission.Type.ToString() },
			{ "MissionReward", dailyMission.RewardGoldNumber },
			{ "TotalNumber", dailyMission.TotalNumber },
		});
	}

	public void OnDailyMissionClaimed(int Number, DailyMissionsTier tier, DailyMission dailyMission)
	{
		if (!Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledCollectDailyMissionEvents)
		{
			return;
		}

		Amplitude.Instance.logEvent(DAILY_QUEST_CLAIMED, new Dictionary<string, object>() {
			{ "Number", Number },
			{ "NumberMissionsInPack", tier.NumberMissionsInPack },
			{ "GoldRewards", tier.GoldRewards },
			{ "MinGameEnds", tier.MinGameEnds },
			{ "MaxGameEnds", tier.MaxGameEnds },
			{ "Name", dailyMission.Type.ToString() },
			{ "MissionReward", dailyMission.RewardGoldNumber },
			{ "TotalNumber", dailyMission.TotalNumber },
			{ "MatchesCount", Singleton<PlayerRewardManager>.Instance.DailyMatchesCount },
		});
	}

	public void ChestOpenedEvent( ChestOpenEventParams chest_params )
	{
		Dictionary<string, object> dict = chest_params.AsDict();
		Amplitude.Instance.logEvent( OPEN_CHEST_EVENT, dict );
	}

	public void ShowCharacterOffer(CharacterOfferParams offerParams)
	{
		Amplitude.Instance.logEvent(SHOW_CHARACTER_OFFER, offerParams.AsDict());
	}

	public void RewardCharacterOffer(CharacterOfferParams offerParams)
	{
		Amplitude.Instance.logEvent(REWARD_CHARACTER_OFFER, offerParams.AsDict());
	}

	public void ShowSuperGift()
	{
		Amplitude.Instance.logEvent(SHOW_SUPER_GIFT);
	}

	/// <summary>
	/// The payload comes from giftParams.Reward(), not from an AsDict method as in the other
	/// handlers.
	/// </summary>
	public void RewardSuperGift(SupperGiftParams giftParams)
	{
		Amplitude.Instance.logEvent(REWARD_SUPER_GIFT, giftParams.Reward());
	}

    public void DailyGiftEvent( DailyGiftEventParams daily_params )
	{
		Dictionary<string, object> dict = daily_params.AsDict();
		Amplitude.Instance.logEvent( OPEN_DAILY_BONUS_EVENT, dict );
	}

	/// <summary>
	/// Amplitude logging depends on IsAmplitudeShowAdsTracking. The AppsFlyer event is sent on its
	/// own whenever the type is anything other than exactly "banner"; the comparison is
	/// case-sensitive.
	/// </summary>
	public void AdShowEvent(string type, string screen)
	{
		Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "place ads", screen },
			{ "type", type },
        };

		if (Singleton<GameManager>.Instance.Config.GameSettings.IsAmplitudeShowAdsTracking)
		{
			Amplitude.Instance.logEvent(AD_SHOW, param);
		}

		if (type != "banner")
		{
			Dictionary<string, string> afParam = new Dictionary<string, string>
			{
				{ "af_content_type", type },
				{ "screen", screen }
			};

			AppsFlyer.trackRichEvent("af_ironsource_show", afParam);
		}
	}

	/// <summary>
	/// Only the AppsFlyer path sends anything here, and only when the type is not exactly "banner".
	/// </summary>
	public void AdUnavailableEvent( string type, string screen )
	{
		Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "place ads", screen },
			{ "type", type },
        };

		if (type != "banner")
		{
			Dictionary<string, string> afParam = new Dictionary<string, string>
			{
				{ "af_content_type", type },
				{ "screen", screen }
			};

			AppsFlyer.trackRichEvent("af_ironsource_unavailable", afParam);
		}
	}

	/// <summary>
	/// The first call sets the persisted "notification_status_sent" flag, and every later call
	/// returns at once, even across app restarts.
	/// </summary>
	public void PushNotificationStatus(bool status)
	{
		if ( CustomPlayerPrefs.GetBool( "notification_status_sent" ) )
		{
			return;
		}

		CustomPlayerPrefs.SetBool( "notification_status_sent", true );
	}

	public void NotificationOpen(string type)
	{
		Amplitude.Instance.logEvent(NOTIFICATION_OPEN_EVENT, new Dictionary<string, object>() {
			{ "type push", type }
		});
	}

	public void RateApp()
	{
	}

	/// <summary>
	/// With no argument the step defaults to 1, so the event is "Start tutorial step 1".
	/// </summary>
	public void TutorialStartedEvent( int step = 1 )
	{
		string eventName = string.Format( TUTORIAL_STARTED, step );
		Amplitude.Instance.logEvent( eventName );
		if ( step == 1 )
		{
			Debug.Log( "Start tutorial step 1" );
		}
	}

	/// <summary>
	/// Uses the tutorial-specific payload. The debug log fires only for a Tutorial battle at step
	/// 2.
	/// </summary>
	public void TutorialFinishedEvent( GameEndEventParams end_game_params, int step = 1 )
	{
		string eventName = string.Format( TUTORIAL_FINISHED, step );

		Dictionary<string, object> dict = end_game_params.AsTutorialDict();
		Amplitude.Instance.logEvent( eventName, dict );

		if ( end_game_params.GameType == BattleTypeEnum.Tutorial && step == 2 )
		{
			Debug.Log( "End tutorial step " + step );
		}
	}

	/// <summary>
	/// A real-money buy swaps the name and payload to the purchase variant and registers its
	/// receipt with PaymentsAppStoreRealService. Amplitude logging needs both the buy-item tracking
	/// flag and a non-money buy type, so a money purchase only reaches the receipt registration.
	/// </summary>
	public void BuyEvent( BuyEventParams buy_params )
	{
		string eventName = BUY_EVENT;
		Dictionary<string, object> dict = buy_params.AsBuyDict();
		if ( buy_params.BuyType == BuyType.Money )
		{
			eventName = PURCHASE_EVENT;
			dict = buy_params.AsPurchaseDict();

			Singleton<PaymentsAppStoreRealService>.Instance.ReqisterReceipt(buy_params.Product, buy_params.Place);
		}

		if (Singleton<GameManager>.Instance.Config.GameSettings.IsAmplitudeBuyItemTracking && buy_params.BuyType != BuyType.Money)
		{
			Amplitude.Instance.logEvent(eventName, dict);
		}
	}

	/// <summary>
	/// The payload is logged under the trial event name, and the SUBSCRIPTION_EVENT name held in
	/// eventName is not passed to Amplitude. Setting window_type through the indexer replaces any
	/// key already in the dictionary, where Add would throw.
	/// </summary>
	public void SubscriptionEvent(BuyEventParams buy_params)
	{
		string eventName = SUBSCRIPTION_EVENT;
		Dictionary<string, object> dict = buy_params.AsPurchaseDict();
		// The receipt is registered before the Amplitude event is logged.
		dict["window_type"] = Singleton<RSManager>.Instance.VIPScreenType;

		Singleton<PaymentsAppStoreRealService>.Instance.ReqisterReceipt(buy_params.Product, buy_params.Place);
		Amplitude.Instance.logEvent(SUBSCRIPTION_TRIAL_EVENT, dict);
	}

	public void ShowVIPScreenEvent(string place)
	{
		string eventName = SHOW_VIP_SCREEN_EVENT;
		Dictionary<string, object> dict = new Dictionary<string, object>() {
			{ "place", place },
			{ "window_type", Singleton<RSManager>.Instance.VIPScreenType }
		};
		
		Amplitude.Instance.logEvent(eventName, dict);
	}

	public void ClickSubscriptionButtonEvent(BuyEventParams buyParams)
	{
		string eventName = CLICK_SUBSCRIPTION_BUTTON_EVENT;
		Dictionary<string, object> dict = buyParams.AsClickDict();
		// window_type is added after AsClickDict, so it reflects the VIP screen type at the moment
		// of the click.
		dict["window_type"] = Singleton<RSManager>.Instance.VIPScreenType;

		Amplitude.Instance.logEvent(eventName, dict);
	}
	
	public void CompletedAndroidPurchase( string ProductId, string CurrencyCode, int Quantity,
	                                     double UnitPrice, string Receipt, string Signature )
	{
	}

	public void CompletedIosPurchase( string ProductId, string CurrencyCode, int Quantity, 
	                                 double UnitPrice, string TransactionId, string Receipt )
	{
	}

	/// <summary>
	/// Example: on the first call to "Menu" with current_screen empty, it logs the change, reports
	/// no duration and starts the timer. Twelve seconds later a call to "Shop" logs the change and
	/// reports about 12 seconds for "Menu". A repeated call with the current screen returns early
	/// without restarting the timer.
	/// </summary>
	public void ScreenChange( string from, string to )
	{
		if( to == current_screen )
			return;

		ScreenChangeEvent( to );

		if( current_screen != string.Empty )
		{
			// Uses local wall-clock time, so a clock change between calls can make the duration
			// wrong or negative.
			var duration = ( DateTime.Now - change_time ).TotalSeconds;
			ScreenDurationEvent( current_screen, duration );
		}

		// Updated only after the duration is reported, so the duration is charged to the screen
		// being left.
		current_screen = to;
		change_time = DateTime.Now;
	}




	public void StartBuyEvent( BuyEventParams buy_params )
	{
	}

	public void FailedBuyEvent( BuyEventParams buy_params )
	{
	}
	
	public void ScreenChangeEvent( string screen )
	{
	}

	public void ScreenDurationEvent( string screen, double duration )
	{
	}
	
	public void CharactersChangedEvent( int count )
	{
	}
	
	public void ButtonPressed( string name )
	{
	}

	public void GoldAddedEvent( int count )
	{
	}
	
	public void BattlesWonEvent( int count )
	{
	}

	public void ThrowEvent( ThrowEventParams throw_params )
	{
	}
	
	public void SecondChanceEvent( SecondChanceEventParams second_chance_params )
	{
	}

	public void TutorialSkippedEvent()
	{
	}

	public void RewardsRecievedEvent( int count )
	{
	}
}

#region Throw Data

/// <summary>
/// Tallies for one throw by an attacker with a weapon. Miss starts true and stays true until a hit
/// clears it.
/// </summary>
public class ThrowInfo
{
	public Character Attacker;
	
	public WeaponData Weapon;
	
	public int Damage;
	
	public bool Miss = true;
	
	public int Headshots;
	
	public int Hits;
	
	/// <summary>
	/// Resets every tally along with the attacker and weapon, so one instance can be reused for
	/// each throw without leftovers from the last one.
	/// </summary>
	public void Init( Character attacker, WeaponData weapon )
	{
		Attacker = attacker;
		
		Weapon = weapon;
		
		Miss = true;
		
		Damage = 0;
		
		Headshots = 0;
		
		Hits = 0;
	}	

}

#endregion
