/*
 * Base for achievement-style rewards. Subclasses supply the current count and the target, and the
 * base derives reachability, progress and text from them. Grabbing a reward is stored per Name and
 * pays FirstRewardCoins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class PlayerReward : ScriptableObject 
{
    public string Name;
    public string Header = "Some Header";
    public string Description = "Some Description";
    public string RewardedDescription = string.Empty;

    public bool IsGrabbed
    {
        get { return CustomPlayerPrefs.GetBool("reward_" + Name + "_is_grabbed", false); }
        set { CustomPlayerPrefs.SetBool("reward_" + Name + "_is_grabbed", value); }
    }

	public Sprite Icon;
    public Sprite DisableIcon;
    public Sprite ActiveArch;
	public Sprite DisableArch;

    public Sprite ProgressLine;

    public Sprite AdditionalLayer;
    public Sprite DisableAdditionalLayer;
    public int Coins;
    public int FirstRewardCoins;
	public bool IsSnowNumber;
    public bool IsProgress;
    public float AdditionalHeight;

    public List<PlayerReward> Dependencies;

    public ShowPlace PlaceForShowing;

    public bool IsShowed;
    public PlayerRewardType RewardType;

    [HideInInspector]
    public bool IsNewAchivement = true;

    public virtual int TotalNumber() { return 0; }
    public virtual int Number() { return 0; }

    /// <summary>
    /// Dependencies are checked first and recursively, so a grabbed reward stays unreachable while
    /// any dependency is not, and dependency chains must not loop. After that, the reward needs a
    /// nonzero count at or above the target, or an earlier grab: with the default target 0, a
    /// single headshot is enough.
    /// </summary>
    public virtual bool IsReachable()
    {
        if(Dependencies != null && Dependencies.Count > 0)
        {
            for (int i = 0; i < Dependencies.Count; i++)
            {
                if (!Dependencies[i].IsReachable()) return false;
            }
        }

        return (Number() != 0 && Number() >= TotalNumber()) || IsGrabbed;
    }

    public float Progress() 
    {
        // A zero target returns 0 instead of dividing; a count of 3 against a target of 5 gives
        // 0.6.
        if (TotalNumber() == 0) return 0;
        return (float)Number() / (float)TotalNumber();
    }

    public virtual void FormatText(Text Text, string Replacer)
    {
        // Substitutes into the Text's current content; the base version ignores Replacer.
        Text.text = Text.text.Replace("{number}", Number().ToString());
        Text.text = Text.text.Replace("{total}", TotalNumber().ToString());
    }

    public virtual void Grab()
    {
        IsGrabbed = true;
        Singleton<Player>.Instance.AddGold(FirstRewardCoins, true);
    }

    public enum ShowPlace
    {
        AnyWhere,
        MainMenu,
        EndScreen,
        InBattle,
        InDucks,
        InChest
    }

    public enum PlayerRewardType
    {
        Win,
        Headshot,
        Fatality,
        ShotSpree,
        TryHard,
        Characters,
        WinStreak,
        DuckHunter,
        Gladiator,
        ZombieFamily,
        BountyHunter,
        GoldCollector,
		Bullseye
    }
}
