/*
 * Shop data and purchase logic covering timed deals, store items, a bundle and subscriptions, with
 * the active deal and the battle counters kept in CustomPlayerPrefs. GetCurrentDeal expires a
 * stored deal once its Duration in seconds has passed and, unless told not to, starts a random
 * available deal, saving its name and start time. Deal.IsCurrent and TimeToEnd read those same two
 * keys. IncreaseBattleCount raises each deal's counter only while no deal runs, and those counters
 * gate deals through MinMatches. Purchases are granted through GiveToPlayer, which Restore repeats
 * for products InAppPurchasing reports as owned; each grant ends with
 * PlayerRewardManager.HandleReachedRewards.
 */
using System;
using System.Collections.Generic;
using EasyMobile;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class Upgrade
{
    public string Name;
	public UpgradeType UpgradeType;
}

[Serializable]
public class Deal
{
    public bool Enabled;

    public string Name;
    public string Title;
    public Sprite Image;

	public Upgrade UpgradeType;

    //for some deals there are extra items as rewards
    public ItemConfiguration[] Rewards;

    /// <summary>
    /// OnlyForBuyers and OnlyForNotBuyers are each checked against Player.Buyer, so setting both
    /// makes the deal unavailable to everyone.
    /// </summary>
    public bool OnlyForBuyers;
    public bool OnlyForNotBuyers;
    public bool RemovesAds;

    public GameObject SpecialPopup;

    /// <summary>
    /// Lifetime in seconds, compared against TotalSeconds since the stored start time.
    /// </summary>
    public int Duration;

    /// <summary>
    /// The number of counted battles AvailableToPlayer requires. The default of 1 keeps a deal
    /// unavailable until at least one battle has been counted for it.
    /// </summary>
    public int MinMatches = 1;

    /// <summary>
    /// True while this deal's name is the stored current deal and no more than Duration seconds
    /// have passed since the stored start. For example, Duration 3600 started 1800 seconds ago is
    /// current. Unlike GetCurrentDeal, this never clears or starts a deal.
    /// </summary>
    public bool IsCurrent
    {
        get
        {
            return
                CustomPlayerPrefs.GetString("current_deal", string.Empty) == Name &&
                (DateTime.Now - CustomPlayerPrefs.GetDateTime("current_deal_start", DateTime.MinValue)).TotalSeconds <= Duration;
        }
    }

    /// <summary>
    /// Checks run in order: enabled, the buyer restrictions, then this deal's saved battle count
    /// against MinMatches. The first failing check returns false.
    /// </summary>
    public bool AvailableToPlayer
    {
        get
        {
            if (!Enabled) return false;
            if (OnlyForBuyers && !Singleton<Player>.Instance.Buyer) return false;
            if (OnlyForNotBuyers && Singleton<Player>.Instance.Buyer) return false;
            //check if enough matches
            if (BattleCount() < MinMatches) return false;
            return true;
        }
    }



    /// <summary>
    /// Each reward runs CheckPlayer before GiveToPlayer(true, null). Ad removal is then applied if
    /// set, and this deal's battle counter is reset so it must collect MinMatches again. Reached
    /// player rewards are handled last, after every item is granted.
    /// </summary>
    public void GiveToPlayer()
    {
        foreach (ItemConfiguration reward in Rewards)
        {
            reward.CheckPlayer();
            reward.GiveToPlayer(true, null);
        }

        if (RemovesAds)
        {
            Singleton<StatisticsManager>.Instance.AdsRemoved = true;
        }

        ClearBattles();

        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
    }

    /// <summary>
    /// Zero when the deal is not current; otherwise start plus Duration minus now. For example,
    /// Duration 3600 started 1000 seconds ago leaves 2600 seconds.
    /// </summary>
    public TimeSpan TimeToEnd()
    {
        if (!IsCurrent)
            return new TimeSpan(0,0,0);

        return
            CustomPlayerPrefs.GetDateTime("current_deal_start", DateTime.MinValue).AddSeconds(Duration) - DateTime.Now;
    }

    /// <summary>
    /// The per-deal counter is stored under Deal_{Name}_Battles and is read then rewritten, so
    /// deals sharing a Name share one counter.
    /// </summary>
    public void AddBattle()
    {
        CustomPlayerPrefs.SetInt(string.Format("Deal_{0}_Battles", Name), BattleCount() + 1);
    }

    public void ClearBattles()
    {
        CustomPlayerPrefs.SetInt(string.Format("Deal_{0}_Battles", Name), 0);
    }

    public int BattleCount()
    {
        return CustomPlayerPrefs.GetInt(string.Format("Deal_{0}_Battles", Name), 0);
    }

    /// <summary>
    /// Grants again only when the store reports the product named Name as owned.
    /// </summary>
    public void Restore()
    {
        if (InAppPurchasing.IsProductOwned(Name))
        {
            this.GiveToPlayer();
        }
    }
}

[Serializable]
public class IAPShopItem
{
    public string Name;
    public string Description;

    public Sprite Background;
    public Sprite Icon;
    public IAPSpecialItem SpecialItemName;
    public string SpecialItemText;

    public ItemConfiguration Item;

    public bool OnSale;

    public int Order;

    public bool IsShowPrice = true;

    /// <summary>
    /// Price text, value and currency are looked up through GameManager, using Name as the product
    /// name.
    /// </summary>
    public string MoneyValue
    {
        get
        {

            return GameManager.GetProductLocalizedString(Name);
        }
    }

    public decimal MoneyDecimal
    {
        get
        {
            return GameManager.GetProductLocalizedPrice(Name);
        }
    }


    public string MoneyCurrency
    {
        get
        {
            return GameManager.GetProductCurrency(Name);
        }
    }


    /// <summary>
    /// Sets both ad flags on StatisticsManager and asks GameManager to add the no-ads characters.
    /// </summary>
    public static void GiveNoAdsItems()
    {
        Singleton<StatisticsManager>.Instance.AdsRemoved = true;
        Singleton<StatisticsManager>.Instance.IsNoAdsPurchased = true;
        Singleton<GameManager>.Instance.AddNoAdsCharacters();
    }

    /// <summary>
    /// Plain items give Item. NoAds also grants 15000 gold and plays two sounds. DoubleGold enables
    /// double gold for GameSettings.DoubleGoldMatches matches, not for
    /// ShopSettings.DoubleGoldMatches. WatchAds and Offerwall reach the default branch and give
    /// Item like plain items. Reached player rewards are handled after every branch.
    /// </summary>
    public void GiveToPlayer()
    {
        if (SpecialItemName == IAPSpecialItem.None)
        {
            Item.GiveToPlayer(false, null);
        }
        else
        {
            switch (SpecialItemName)
            {
                case IAPSpecialItem.NoAds:
                    GiveNoAdsItems();
                    Singleton<Player>.Instance.AddGold(15000, true);
                    Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RewardCharacter, 1f, 0f);
                    Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RewardGold, 1f, 0f);
                    break;

                case IAPSpecialItem.DoubleGold:
                    Singleton<Player>.Instance.DoubleGold = true;
                    Singleton<Player>.Instance.DoubleGoldMatchesLeft = Singleton<GameManager>.Instance.Config.GameSettings.DoubleGoldMatches;
                    break;

                default:
                    Item.GiveToPlayer(false, null);
                    break;
            }
        }

        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
    }

    /// <summary>
    /// False once a NoAds or DoubleGold purchase is already in effect; every other kind returns
    /// true.
    /// </summary>
    public bool IsActual()
    {
        switch (SpecialItemName)
        {
            case IAPSpecialItem.NoAds:
                return !Singleton<StatisticsManager>.Instance.AdsRemoved;

            case IAPSpecialItem.DoubleGold:
                return !Singleton<Player>.Instance.DoubleGold;

            default:
                return true;
        }
    }

    /// <summary>
    /// Only special items are restored here; an item whose SpecialItemName is None is never granted
    /// again by this method, even if owned.
    /// </summary>
    public void Restore()
    {
        if (SpecialItemName != IAPSpecialItem.None)
        {
            if (InAppPurchasing.IsProductOwned(Name))
            {
                GiveToPlayer();
            }
        }
    }

    public enum IAPSpecialItem
    {
        None,
        DoubleGold,
        NoAds,
        WatchAds,
        Offerwall
    }
}

[Serializable]
public class ShopBundle
{
    public string Name;

    public Sprite Icon;
    public Sprite Image;

    public int Gold;
    public bool IncludeNoAds;
    public string[] Characters;
    
    public bool ShowOnlyForPayers;

    public int Timeout;
}

[Serializable]
public class SubscriptionItem
{
    public string Name;
    public string Id;

    /// <summary>
    /// Resolves the store product by Id, then prices it by that product's Name.
    /// </summary>
    public decimal MoneyDecimal
    {
        get
        {
            return GameManager.GetProductLocalizedPrice(InAppPurchasing.GetIAPProductById(Id).Name);
        }
    }

    public string MoneyLocalizedString
    {
        get
        {
            return GameManager.GetProductLocalizedString(InAppPurchasing.GetIAPProductById(Id).Name);
        }
    }
}

[CreateAssetMenu] 
public class ShopSettings : ScriptableObject
{
    public ShopBundle Bundle;
    public Upgrade[] Upgrades;
    public Deal[] Deals;
    public IAPShopItem[] IAPItems;

    public SubscriptionItem[] SubscriptionItems;

    public int DoubleGoldMatches = 10;

    /// <summary>
    /// Returns the first deal with that Name, or null. GetCurrentDeal uses it to resolve the stored
    /// name.
    /// </summary>
    public Deal GetDealByName(string name)
    {
        foreach (Deal deal in Deals)
        {
            if (deal.Name == name) return deal;
        }

        return null;
    }

    public SubscriptionItem GetSubscriptionItemByName(string name)
    {
        foreach (SubscriptionItem subscriptionItem in SubscriptionItems)
        {
            if (subscriptionItem.Name == name) return subscriptionItem;
        }

        return null;
    }

    public SubscriptionItem GetSubscriptionItemById(string id)
    {
        foreach (SubscriptionItem subscriptionItem in SubscriptionItems)
        {
            if (subscriptionItem.Id == id) return subscriptionItem;
        }

        return null;
    }

    public IAPShopItem GetShopItemByName(string name)
    {
        foreach (IAPShopItem item in IAPItems)
        {
            if (item.Name == name)
                return item;
        }

        return null;
    }

    #region DoubleGoldCounter
    /// <summary>
    /// The double gold counter's key matches the one Deal.BattleCount would build for a deal named
    /// DoubleGold.
    /// </summary>
    public int DoubleGoldBattles()
    {
        return CustomPlayerPrefs.GetInt("Deal_DoubleGold_Battles", 0);
    }

    public void ClearDoubleGoldBattles()
    {
        CustomPlayerPrefs.SetInt("Deal_DoubleGold_Battles", 0);
    }
    #endregion

    /// <summary>
    /// Calls GetCurrentDeal with no_suggest true, so this check never starts a new deal, and
    /// nothing is counted while a deal runs. Otherwise every deal, including disabled ones, and the
    /// double gold counter each go up by one.
    /// </summary>
    public void IncreaseBattleCount()
    {
        if (GetCurrentDeal(true) == null)
        {
            Debug.Log("Adding battles to deals");
            foreach (Deal deal in Deals)
            {
                deal.AddBattle();
            }

            CustomPlayerPrefs.SetInt("Deal_DoubleGold_Battles", DoubleGoldBattles() + 1);
        }
        else
        {
            Debug.Log("Deal is active, not adding battle");
        }
        
    }

    /// <summary>
    /// Resolves the stored deal first and returns it if it exists and fewer than Duration seconds
    /// have passed. Otherwise both keys are cleared and saved, which also drops a name that no
    /// longer matches any deal. For example, with Duration 600 and a start 700 seconds ago, 700
    /// &lt; 600 fails and the keys are cleared. Then, unless no_suggest is set, it picks uniformly
    /// among AvailableToPlayer deals, stores the pick with the current time, saves, and resets that
    /// deal's battle counter.
    /// </summary>
    public Deal GetCurrentDeal(bool no_suggest = false)
    {
        //Find current deal
        string name = CustomPlayerPrefs.GetString("current_deal", string.Empty);
        DateTime start = CustomPlayerPrefs.GetDateTime("current_deal_start", DateTime.MinValue);

        if (name != string.Empty)
        {
            Deal deal = GetDealByName(name);
            bool ok = deal != null && (DateTime.Now - start).TotalSeconds < deal.Duration;
            if (ok) return deal;

            //Time for deal ended, invalidate
            CustomPlayerPrefs.SetString("current_deal", string.Empty);
            CustomPlayerPrefs.SetDateTime("current_deal_start", DateTime.MinValue);
            CustomPlayerPrefs.Save();
        }

        if (no_suggest) return null;

        //Pick a random available deal
        List<Deal> availableDeals = new List<Deal>();
        foreach (Deal deal in Deals)
        {
            if (deal.AvailableToPlayer) availableDeals.Add(deal);
        }

        if (availableDeals.Count > 0)
        {
            Deal deal = availableDeals[Random.Range(0, availableDeals.Count)];

            CustomPlayerPrefs.SetString("current_deal", deal.Name);
            CustomPlayerPrefs.SetDateTime("current_deal_start", DateTime.Now);
            CustomPlayerPrefs.Save();

            deal.ClearBattles();

            return deal;
        }

        return null;
    }
}
