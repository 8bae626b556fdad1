/*
 * Holds the data shapes for the remote game config read by JsonUtility and copies them into
 * GameManager's live config. GameConfigUpdate.ApplyUpdate first runs
 * GameSettingsUpdate.ApplyUpdate, which overwrites the scalar settings and merges or replaces each
 * optional section that is present. It then rebuilds the daily bonus days and the character list.
 * Null sections leave their part of the config alone; scalar settings are always overwritten.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VIPScreens {
	/// <summary>
	/// Copied into game settings as a whole object when present.
	/// </summary>
	public string Forced;
	public List<string> Allowed;
}

[Serializable]
public class DailyMissions {
	public List<DailyMissionsTier> Tiers;
}

[Serializable]
public class GameSettingsUpdate {
	/// <summary>
	/// Scalar fields are copied over unconditionally, so a key missing from the JSON sets its
	/// setting to the field's default, 0 or false.
	/// </summary>
	public int DisabledAdsBattles;
	public bool ShowBanner = false;
	public bool InterstitialAdShowAfterSettings = false;
	public bool InterstitialAdShowAfterGame = false;
	public bool InterstitialAdShowOnlyAfterWin = false;
	public int InterstitialAdShowEachN = 0;
	public int ShowRateRequestAfterNWins = 0;
	public int OpenDucksWins = 0;
	public int OpenMultiplayerWins = 0;
	public int OpenTournamentWins = 0;

	public bool IsEnabledReturnVIP;
	public bool IsEnabledAppStartVIP;
	public bool IsFailInterstitialVIP;
	public bool IsEnabledFirstSessionVIP;

    public bool IsAmplitudeShowAdsTracking;
    public bool IsAmplitudeBuyItemTracking;

    public bool IsTryCharacterEnabledOnAndroid;
    public bool IsTryCharacterEnabledOnIOS;

    public bool IsEnabledCollectDailyMissionEvents;

    public BattleMatch[] BattleMatches;
	public SuperGiftConfig SuperGiftConfig;
	public OfferCharacterConfig OfferCharacterConfig;
	public VIPScreens VIPScreens;
	public DailyMissions DailyMissions;
	public I18N I18N;

    public void ApplyUpdate() {
        // Runs before any Config access below.
        Singleton<GameManager>.Instance.CheckForConfig();
		Singleton<GameManager>.Instance.Config.GameSettings.DisabledAdsBattles = DisabledAdsBattles;
		Singleton<GameManager>.Instance.Config.GameSettings.ShowBanner = ShowBanner;
		Singleton<GameManager>.Instance.Config.GameSettings.InterstitialAdShowAfterSettings = InterstitialAdShowAfterSettings;
		Singleton<GameManager>.Instance.Config.GameSettings.InterstitialAdShowAfterGame = InterstitialAdShowAfterGame;
		Singleton<GameManager>.Instance.Config.GameSettings.InterstitialAdShowOnlyAfterWin = InterstitialAdShowOnlyAfterWin;
		Singleton<GameManager>.Instance.Config.GameSettings.InterstitialAdShowEachN = InterstitialAdShowEachN;
		Singleton<GameManager>.Instance.Config.GameSettings.ShowRateRequestAfterNWins = ShowRateRequestAfterNWins;
		Singleton<GameManager>.Instance.Config.GameSettings.OpenDucksWins = OpenDucksWins;
		Singleton<GameManager>.Instance.Config.GameSettings.OpenTournamentWins = OpenTournamentWins;
		Singleton<GameManager>.Instance.Config.GameSettings.OpenMultiplayerWins = OpenMultiplayerWins;

		Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledReturnVIP = IsEnabledReturnVIP;
		Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledAppStartVIP = IsEnabledAppStartVIP;
		Singleton<GameManager>.Instance.Config.GameSettings.IsFailInterstitialVIP = IsFailInterstitialVIP;
		Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledFirstSessionVIP = IsEnabledFirstSessionVIP;

		Singleton<GameManager>.Instance.Config.GameSettings.IsEnabledCollectDailyMissionEvents = IsEnabledCollectDailyMissionEvents;

        Singleton<GameManager>.Instance.Config.GameSettings.IsAmplitudeShowAdsTracking = IsAmplitudeShowAdsTracking;
        Singleton<GameManager>.Instance.Config.GameSettings.IsAmplitudeBuyItemTracking = IsAmplitudeBuyItemTracking;

        Singleton<GameManager>.Instance.Config.GameSettings.IsTryCharacterEnabledOnAndroid = IsTryCharacterEnabledOnAndroid;
        Singleton<GameManager>.Instance.Config.GameSettings.IsTryCharacterEnabledOnIOS = IsTryCharacterEnabledOnIOS;

		// Matches apply by index: entry i replaces match i and entries past the current count are
		// appended, while matches past the update's length stay. With 3 existing and 2 incoming, 0
		// and 1 are replaced and 2 is kept; with 2 existing and 4 incoming, 2 are replaced and 2
		// appended.
		if (BattleMatches != null) {
			for (int i = 0; i < BattleMatches.Length; i++) {
				BattleMatch match = BattleMatches[i];

				var settings = Singleton<GameManager>.Instance.Config.BattleMatchesSettings;
				// The list is created on first use so an empty config can still take matches.
				if (settings.Matches == null) {
					settings.Matches = new List<BattleMatch>();
				}
				if (i < Singleton<GameManager>.Instance.Config.BattleMatchesSettings.Matches.Count) {
					Singleton<GameManager>.Instance.Config.BattleMatchesSettings.Matches[i] = match;
				} else {
					Singleton<GameManager>.Instance.Config.BattleMatchesSettings.Matches.Add(match);
				}
			}
		}

		// Texts are replaced only when the update carries them; I18NSettings is created if
		// missing.
		if (this.I18N != null && this.I18N.Texts != null) {
			if (Singleton<GameManager>.Instance.Config.I18NSettings == null) {
				Singleton<GameManager>.Instance.Config.I18NSettings = new I18NSettings();
			}
			Singleton<GameManager>.Instance.Config.I18NSettings.Texts = this.I18N.Texts;
		}

		if (this.SuperGiftConfig != null) {
			Singleton<GameManager>.Instance.Config.GameSettings.SuperGiftSettings.IsEnabled = this.SuperGiftConfig.IsEnabled;
			// The gift list is rebuilt from scratch; an item whose Type matches no configured type
			// is dropped, and a type name listed twice in Types yields one item per match.
			Singleton<GameManager>.Instance.Config.GameSettings.SuperGiftSettings.Items = new List<AbstractGiftData>();
			foreach (var giftItem in this.SuperGiftConfig.Items) {
				foreach (var giftType in Singleton<GameManager>.Instance.Config.GameSettings.SuperGiftSettings.Types) {
					if (giftType.Name == giftItem.Type) {
						// Each item is a copy of Sample, so items of one type keep their own data.
						var item = UnityEngine.Object.Instantiate(giftType.Sample);
						item.ApplyData(giftItem);
						Singleton<GameManager>.Instance.Config.GameSettings.SuperGiftSettings.Items.Add(item);
					}
				}
			}
		}

		// Only IsEnabled and Hours are copied; the rest of OfferCharacterSettings stays.
		if (this.OfferCharacterConfig != null) {
			Singleton<GameManager>.Instance.Config.GameSettings.OfferCharacterSettings.IsEnabled = this.OfferCharacterConfig.IsEnabled;
			Singleton<GameManager>.Instance.Config.GameSettings.OfferCharacterSettings.Hours = this.OfferCharacterConfig.Hours;
		}

		if (this.VIPScreens != null) {
			Singleton<GameManager>.Instance.Config.GameSettings.VIPScreens = this.VIPScreens;
		}

		if (this.DailyMissions != null) {
			foreach (DailyMissionsTier tier in this.DailyMissions.Tiers) {
				// Loops over a copy so Remove can change tier.Missions during the loop; TryParse
				// also writes the parsed value into mission.Type.
				foreach(DailyMission mission in tier.Missions.ToArray()) {
					// A mission of a type this app version does not know is dropped from its tier.
					if (!Enum.TryParse(mission.TypeString, out mission.Type)) tier.Missions.Remove(mission);
				}
			}
			// The filtered tiers replace the existing ones wholesale.
			Singleton<GameManager>.Instance.Config.DailyMissionsSettings.Tiers = this.DailyMissions.Tiers;
		}

        Debug.Log(">> Game Settings Updated");
    }
}

[Serializable]
public class DailyUpdateItem {
    public string Icon;
    public int ItemType;
    public int Value;
    public string Name;
}

[Serializable]
public class CharactersUpdateItem {
	public int OpenType;
	public bool CanBeBoughtWithMoney;
	public int GoldValue;
	public string Name;
	public int OpenTypeValue;

}

/// <summary>
/// Top-level JSON object fetched by PreloadSplash; its sections are applied in the order settings,
/// daily bonus, characters.
/// </summary>
public class GameConfigUpdate {
	public GameSettingsUpdate GameSettings;
    public DailyUpdateItem[] DailyBonus;
	public CharactersUpdateItem[] Characters;

	public void ApplyUpdate() {
		GameSettings.ApplyUpdate();

		var dailyItems = new List<ItemConfiguration>();
		// Days are replaced entirely, in the order received; each icon loads from Resources under
		// "Icons/" plus its name, e.g. "coin" becomes "Icons/coin", and a missing sprite leaves
		// Icon null.
		foreach (var dailyUpdateItem in DailyBonus) {
			var iconPath = "Icons/" + dailyUpdateItem.Icon;
			var newItem = new ItemConfiguration();
			// Arrives as an int and is cast straight to the enum, so the numbers must match its
			// values.
			newItem.ItemType = (ItemType)dailyUpdateItem.ItemType;
			newItem.Value = dailyUpdateItem.Value;
			newItem.Name = dailyUpdateItem.Name;
			newItem.Icon = Resources.Load<Sprite>(iconPath);
			dailyItems.Add(newItem);
		}

		Singleton<GameManager>.Instance.Config.ChestAndDaily.Daily.Days = dailyItems.ToArray();
		Debug.Log(">> Daily Updated");

		// Characters are matched by Name and updated in place; unknown names are skipped, and
		// existing characters the update doesn't name drop out of the new list.
		var oldCharacters = Singleton<GameManager>.Instance.Config.GameSettings.Characters;
		var charactersUpdateList = new List<CharacterData>();
		foreach (var characterUpdate in Characters) {
			CharacterData data = null;
			foreach (var character in oldCharacters) {
				if (character.Name == characterUpdate.Name) {
					data = character;
					break;
				}
			}
			if (data == null) {
				continue;
			}
			data.OpenType = (CharacterOpenType)characterUpdate.OpenType;
			data.CanBeBoughtWithMoney = characterUpdate.CanBeBoughtWithMoney;
			data.GoldValue = characterUpdate.GoldValue;
			data.OpenTypeValue = characterUpdate.OpenTypeValue;
			if (data != null) {
				charactersUpdateList.Add(data);
			}
		}
		// The new list follows the update's order and replaces the old one.
		Singleton<GameManager>.Instance.Config.GameSettings.Characters = charactersUpdateList;
		Debug.Log(">> Characters Updated");
	}
}
