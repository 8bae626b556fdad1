/*
 * Holds per-match tuning read from a settings asset: landscape generation numbers, bot strength,
 * player aim options and event-triggered actions. BattleMatchesSettings picks the entry for the
 * number of matches played. FireEvent runs each action under events whose Type string equals the
 * raised enum name. Landscape values are read by field name through reflection, and a zero value
 * means "use the caller's default".
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

[Serializable]
public class BattleMatchLandscape
{
	public float Width;
	public float Height;
	public float AdditionalHeight;
	public int RandomSeed;
	public float PlatformWidthMin;
	public float PlatformWidthMax;
	public float PlatformHeight;
	public float MinPlatformHeight;
	public float SlopeAngleMin;
	public float SlopeAngleMax;
	public float CornerRadius;
	public float PlayersMinDistance;
	public float PlayersMaxDistance;
	public float PlayerDistanceFromCorner;

	/// <summary>
	/// Looks up a public field by name through reflection, and an unknown name logs the name as a
	/// warning and returns null. Any non-bool value whose text parses as decimal zero counts as
	/// unset: with Width = 0, GetObject("Width", 10f) returns the boxed 10f.
	/// </summary>
	public object GetObject(string Name, object defaultValue)
	{		
		FieldInfo field = GetType().GetField(Name);
		
		if (field == null)
		{
			Debug.LogWarning(Name);
			return null;
		}

		object value = field.GetValue(this);
		if (!(value is bool) && decimal.Parse(value.ToString()) == new decimal(0))
		{
			return defaultValue;
		}

		return value;
	}

	public float GetFloat(string Name, float defaultValue)
	{
		// Unboxing needs the exact boxed type, so GetFloat suits float fields and GetInt suits int
		// fields; a mismatch throws InvalidCastException.
		return (float) GetObject(Name, defaultValue);
	}

	public int GetInt(string Name, int defaultValue)
	{
		return (int)GetObject(Name, defaultValue);
	}
}

[Serializable]
public class BattleMatchAction
{
	public string Type;

	public void Handle()
	{
		// Enum.Parse here is case-sensitive and throws ArgumentException when Type names no
		// ActionType member.
		var type = (ActionType)Enum.Parse(typeof(ActionType), Type);

		switch (type)
		{
			case ActionType.ShowRateUsPopup:
				Singleton<GameManager>.Instance.ShowRatingRequest();
				break;
		}
	}

	public enum ActionType
	{
		ShowRateUsPopup
	}
}

[Serializable]
public class BattleMatchEvent
{
	public enum EventType
	{
		EndBattle
	}

	public string Type;
	public BattleMatchAction[] Actions;
}

[Serializable]
public class BattleMatchAim
{
	public bool IsAutoFatality;
}

[Serializable]
public class BattleMatchPlayer
{
	public BattleMatchAim Aim;
}

[Serializable]
public class BattleMatchBot
{
	public float StartDifficultyMin;
	public float StartDifficultyMax;
	public float DifficultyAfterSecondChance;
	public float DamageRate;
	public float HeadshotDamageRate;
	public float SplashDamageRate;
	public float Health;
}

[Serializable]
public class BattleMatch
{
	public BattleMatchPlayer Player;
	public BattleMatchBot Bot;
	public BattleMatchEvent[] Events;
	public BattleMatchLandscape Landscape;

	public BattleMatch()
	{
		Player = new BattleMatchPlayer();
		Bot = new BattleMatchBot();
		Landscape = new BattleMatchLandscape();
	}
}

[CreateAssetMenu]
public class BattleMatchesSettings : ScriptableObject
{

	public enum BattleEvent
	{
		EndBattle
	}
	public List<BattleMatch> Matches;

	public BattleMatch GetCurrentMatch()
	{
		if (!Singleton<StatisticsManager>.InstanceCreated)
			return new BattleMatch();

		// Indexes by the number of matches played, clamped to the last entry: with three entries
		// and MatchesCount 5, index 2 is used. Until StatisticsManager exists, a fresh default
		// match with no events is returned.
		return Matches[Matches.Count > Singleton<StatisticsManager>.Instance.MatchesCount ? Singleton<StatisticsManager>.Instance.MatchesCount : Matches.Count - 1];
	}

	public void FireEvent(BattleEvent e)
	{
		if (GetCurrentMatch().Events != null && GetCurrentMatch().Events.Length > 0)
		{
			foreach (var ev in GetCurrentMatch().Events)
			{
				if (ev.Type == e.ToString() && ev.Actions.Length > 0)
				{
					foreach (var a in ev.Actions)
					{
						a.Handle();
					}
				}
			}
		}
	}
}
