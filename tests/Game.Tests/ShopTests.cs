/*
 * Tests for the game's shop, purchase, ad, VIP subscription, deal and notification flows, run
 * against a simulated engine. Each test seeds player prefs through Start before boot, then taps
 * named UI targets, advances time with Run and checks gold, StatisticsManager flags, UI objects
 * found in the scene and Log lines. Pay sets InAppPurchasing.TestPayNext before the buy action, so
 * only that purchase succeeds; a plain Buy is refused. Gold figures are checked against a starting
 * balance of 1600, as the first test shows.
 */
using System;
using System.Linq;
using EasyMobile;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Shop, purchases, no-ads, deals, VIP, ads, restore, notifications, analytics.</summary>
    public class ShopTests : GameTest
    {
        // A returning player (tutorial and first session done, 5 matches) on the main menu.
        void Start(string key = "MatchesCount", int value = 5) => Boot(6, () =>
        {
            CustomPlayerPrefs.SetBool("TutorialStarted", true);
            CustomPlayerPrefs.SetBool("FirstRun", false);
            CustomPlayerPrefs.SetInt("MatchesCount", 5);
            // The override is written after MatchesCount, so Start("MatchesCount", 2) leaves 2
            // rather than 5, and Start("FirstRun", 1) replaces the false flag written above.
            CustomPlayerPrefs.SetInt(key, value);
        });

        /// <summary>
        /// Returns null when no active object of that type exists, which is how the tests check
        /// that a popup or screen has closed.
        /// </summary>
        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
        static int Gold => Player.Instance.Gold;
        static StatisticsManager Stats => StatisticsManager.Instance;
        static GameManager Game => GameManager.Instance;
        /// <summary>
        /// The 0.1 step after the tap gives the opened screen time to appear before anything looks
        /// it up.
        /// </summary>
        static void Open(string target) { Tap(target); Run(0.1f); }
        /// <summary>
        /// TestPayNext has to be set before buy() runs, or the purchase is refused like the unpaid
        /// Buy in the first test.
        /// </summary>
        static void Pay(Action buy) { InAppPurchasing.TestPayNext = true; buy(); Run(0.1f); }

        [Fact]
        public void ShopPurchaseIsRefusedThenGrantedWhenPaid()
        {
            Start();
            Open("GoldContainer");
            var item = Object.FindObjectsOfType<IAPItem>().First(i => i.ShopItem.Name == "gold_pack_1");
            Assert.Equal("$0.99", item.PriceText.text);
            // Without TestPayNext the purchase shows a "Please wait" popup and then closes it
            // without granting gold.
            item.Buy();
            Assert.Equal("Please wait", Find<MessagePopup>().Title.text);
            Run(0.1f);
            Assert.Null(Find<MessagePopup>());
            // Gold is still the starting 1600, so the refused purchase granted nothing.
            Assert.Equal(1600, Gold);
            Pay(item.Buy);
            // The paid gold_pack_1 adds 2000: 1600 + 2000 = 3600.
            Assert.Equal(3600, Gold);
            // Receipt registration is logged later, so the engine runs until that line appears,
            // with 5 as the limit.
            Engine.RunUntil(() => Log.Any(l => l.Contains("receipts/register")), 5);
            Assert.Contains(Log, l => l.Contains("receipts/register"));
            Pay(Object.FindObjectsOfType<IAPItem>().First(i => i.ShopItem.Name == "No_ads").Buy);
            // The No_ads pack grants 15000 gold (3600 to 18600), sets AdsRemoved and is removed
            // from the shop list.
            Assert.Equal(18600, Gold);
            Assert.True(Stats.AdsRemoved);
            Assert.DoesNotContain(Object.FindObjectsOfType<IAPItem>(), i => i.ShopItem.Name == "No_ads");
        }

        [Fact]
        public void NoAdsScreenBuysNoAdsAndHidesTheBanner()
        {
            Start();
            Open("NoAdsBannerButton");
            Assert.Equal("$9.99", Find<NoAdsScreen>().DiscountText.GetComponent<UnityEngine.UI.Text>().text);
            // The persistent screen stays hidden while the no-ads screen is open and comes back
            // once the purchase closes it.
            Assert.Null(Find<PersistentScreen>());
            Pay(() => Tap("BuyButton"));
            Assert.True(Stats.AdsRemoved && Stats.IsNoAdsPurchased);
            Assert.True(Game.Config.GameSettings.GetCharacter("z_baseballer").Opened);
            // The no-ads screen grants the same 15000 gold (1600 to 16600), unlocks z_baseballer
            // and removes the no-ads banner.
            Assert.Equal(16600, Gold);
            Assert.Null(Find<NoAdsScreen>());
            Assert.NotNull(Find<PersistentScreen>());
            Assert.Null(Find<NoAdsBanner>());
        }

        [Fact]
        public void RemoveAdsPopupBuysNoAds()
        {
            Start();
            Open("SettingsButton");
            // The settings button shows its price, $4.99, as part of its label.
            Assert.Equal("Remove Ads $4.99", Find<RemoveAdsButton>().ButtonText.text);
            Open("RemoveAdsButton");
            Pay(() => Tap("RemoveAdsPopup.BuyUpgrade"));
            Assert.True(Stats.AdsRemoved);
            // Removing ads through this popup sets AdsRemoved but not DoubleGold.
            Assert.False(Player.Instance.DoubleGold);
            Assert.Null(Find<RemoveAdsPopup>());
        }

        [Fact]
        public void DealShowsAfterEnoughBattlesAndIsBought()
        {
            Start();
            // The deal popup appears only on the third after-game return. The first two leave it
            // hidden.
            Tap("MainMenuScreen.AfterEndGameScreen");
            Tap("MainMenuScreen.AfterEndGameScreen");
            Assert.Null(Find<DealPopup>());
            Tap("MainMenuScreen.AfterEndGameScreen");
            var popup = Find<DealPopup>();
            Assert.Equal("Starter Pack", popup.Title.text);
            Assert.StartsWith("23:59:", popup.TimerText.text);
            Pay(popup.BuyUpgrade);
            // The starter pack adds 5000 gold (1600 to 6600) and unlocks z_pirat.
            Assert.Equal(6600, Gold);
            Assert.True(Game.Config.GameSettings.GetCharacter("z_pirat").Opened);
            Assert.Null(Find<DealPopup>());
        }

        [Fact]
        public void DoubleGoldPopupAfterTenBattlesDoublesGold()
        {
            // The counter is seeded at 9, so this one battle brings it to ten and opens the
            // double-gold popup.
            Start("Deal_DoubleGold_Battles", 9);
            Tap("MainMenuScreen.AfterEndGameScreen");
            Assert.Equal("$2.99", Find<DoubleGoldPopup>().BuyButtonText.text);
            Pay(() => Tap("DoubleGoldPopup.BuyUpgrade"));
            Player.Instance.AddGold(100, false);
            // With double gold bought, adding 100 yields 200: 1600 + 200 = 1800.
            Assert.Equal(1800, Gold);
        }

        [Fact]
        public void SubscriptionSetsExpiryAndPaysCoinsDaily()
        {
            Start("FirstRun", 1);
            // The FirstRun override makes boot count as a first session, and the VIP screen it
            // shows is logged with place "first session".
            Assert.Contains(Log, l => l.StartsWith("Amplitude logEvent Show VIP screen {place: first session"));
            Pay(() => Tap("SubscriptionPopup.OnClickBuy"));
            Assert.True(Stats.DiamondMembershipExpiredDate > DateTime.Now && Stats.AdsRemoved);
            // The subscription adds 1000 gold (1600 to 2600) as well as an expiry date and ad
            // removal.
            Assert.Equal(2600, Gold);
            Assert.Null(Find<SubscriptionPopup>());
            // Moving the last claim back to yesterday makes a daily reward due. Claiming it adds
            // 1000 (to 3600), and a second visit to the main menu shows no reward popup.
            Stats.ClaimCoinsDiamondMembershipDateTime = DateTime.Today.AddDays(-1);
            Tap("MainMenuScreen.MainMenuInit");
            Tap("ClaimButton");
            Run(0.1f);
            Tap("MainMenuScreen.MainMenuInit");
            Assert.Null(Find<MembershipRewardPopup>());
            Assert.Equal(3600, Gold);
        }

        [Fact]
        public void AdGatesAndRewardedAdForFreeCoins()
        {
            Start("MatchesCount", 2);
            // With 2 matches no interstitial is allowed. At 3 the banner is allowed, but the
            // interstitial still waits for BattlesSinceAd.
            Assert.False(Game.CanShowInterstitialAd("after_battle"));
            Stats.MatchesCount = 3;
            Assert.True(Game.CanShowBanner());
            Assert.False(Game.CanShowInterstitialAd("after_battle"));
            CustomPlayerPrefs.SetInt("BattlesSinceAd", 2);
            Assert.True(Game.CanShowInterstitialAd("after_battle"));
            // An allowed check uses up the permission, so the same check right after returns
            // false.
            Assert.False(Game.CanShowInterstitialAd("after_battle"));
            Stats.AdsRemoved = true;
            Assert.False(Game.CanShowAds());

            Open("GoldContainer");
            // The rewarded free_gold ad still runs with ads removed. It adds 100 (to 1700) and
            // counts once in both reward counters.
            Object.FindObjectsOfType<IAPItem>().First(i => i.ShopItem.Name == "free_gold").Buy();
            Run(0.1f);
            Assert.Equal(1700, Gold);
            Assert.Equal(1, GameAdManager.RewardNumber);
            Assert.Equal(1, Stats.RewardsReceived);
            Assert.Contains(Log, l => l.StartsWith("AppsFlyer trackRichEvent af_ironsource_show"));
            Object.FindObjectsOfType<IAPItem>().First(i => i.ShopItem.Name == "offerwall").Buy();
            Assert.Equal("Sorry no ads", Find<MessagePopup>().Title.text);
            Engine.Reachability = NetworkReachability.NotReachable;
            // When offline, the rewarded ad shows a "not available" message. All popups are
            // searched because an earlier one may still be open.
            GameAdManager.ShowVideoForReward(null, AdLocation.ItemStore, "offline");
            Assert.Contains(Object.FindObjectsOfType<MessagePopup>(), p => p.Message.text == "Reward ad is not available now");
        }

        [Fact]
        public void PauseSchedulesNotificationsRestoreFindsNothingBattleAsksRating()
        {
            Start("MatchesCount", 2);
            // The host "pause" command schedules local notifications, and its output is thrown
            // away.
            Host.Program.Execute(new[] { "pause" }, System.IO.TextWriter.Null);
            Assert.True(Notifications.Pending.Count >= 12);
            Assert.Contains(Notifications.Pending, n => n.content.title == "Daily gift" && n.deliveryTime.Hour == 10);
            // Ending a battle at this match count asks for a store rating.
            Game.Config.BattleMatchesSettings.FireEvent(BattleMatchesSettings.BattleEvent.EndBattle);
            Assert.Contains("StoreReview: rating requested", Log);
            Open("SettingsButton");
            // With nothing bought, restoring still reports success but leaves both AdsRemoved and
            // DoubleGold false.
            Tap("SettingsScreen.RestorePurchases");
            Run(0.1f);
            Assert.Equal("Purchases restored", Find<MessagePopup>().Message.text);
            Assert.False(Stats.AdsRemoved || Player.Instance.DoubleGold);
        }

        [Fact]
        public void PriceFormats()
        {
            Assert.Equal("$0.99", 0.99m.FormatCurrency("USD"));
            // BHD is formatted with three decimals and ends with a right-to-left mark. The unknown
            // code XXX gives a bare number.
            Assert.Equal("1.000 د.ب.\u200F", 1m.FormatCurrency("BHD"));
            Assert.Equal("0.5", 0.5m.FormatCurrency("XXX"));
        }

        [Fact]
        public void DealAvailability()
        {
            Start("Deal_mega_deal_Battles", 5);
            var shop = Game.Config.Shop;
            CustomPlayerPrefs.SetInt("Deal_starter_pack_Battles", 3);
            Player.Instance.Buyer = true;
            // Even with mega_deal seeded at 5 and the player marked as a buyer, no deal is current
            // before the next battle.
            Assert.Null(shop.GetCurrentDeal());
            shop.IncreaseBattleCount();
            Assert.Equal("mega_deal", shop.GetCurrentDeal().Name);
            shop.IncreaseBattleCount();
            // After the second increase, mega_deal reads 0 while starter_pack reads 4, one above
            // its seeded 3.
            Assert.Equal(0, shop.GetDealByName("mega_deal").BattleCount());
            Assert.Equal(4, shop.GetDealByName("starter_pack").BattleCount());
        }

        [Fact]
        public void VipPopupOncePerScreenButAlwaysOnMainMenu()
        {
            Start();
            Assert.NotNull(Game.ShowDiamondMembershipSubscriptionPopup("main menu icon"));
            Tap("SubscriptionPopup.ClosePopup");
            Run(0.1f);
            // The "main menu icon" place opens the popup every time it is asked.
            Assert.NotNull(Game.ShowDiamondMembershipSubscriptionPopup("main menu icon"));
            Tap("SubscriptionPopup.ClosePopup");
            Open("SettingsButton");
            Run(0.1f);
            Assert.NotNull(Game.ShowDiamondMembershipSubscriptionPopup("locked"));
            Tap("SubscriptionPopup.ClosePopup");
            Run(0.1f);
            // The "locked" place opens the popup once per screen, so a second request on the same
            // settings screen returns null.
            Assert.Null(Game.ShowDiamondMembershipSubscriptionPopup("locked"));
        }
    }
}
