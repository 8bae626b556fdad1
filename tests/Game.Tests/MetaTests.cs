/*
 * Tests the meta systems around the main menu: the bonus slot that shows one call to action, the
 * timed chest and its ad boost, the seven-day daily gift with its skip-a-day offer, daily missions
 * and their tiers, achievements and the super gift. Each test writes saved state through Start's
 * callback before the program runs, then steps simulated time and taps objects by name. Some
 * helpers push saved timestamps forward to mark the daily gift as claimed or the chest as waiting,
 * and these change which button the slot shows.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Bonus slot, chests, daily gift, daily missions, achievements, super gift.</summary>
    public class MetaTests : GameTest
    {
        /// <summary>Boots into the main menu of a player past the tutorial, with the given saved state.</summary>
        void Start(Action saved = null) => Boot(12, () => { CustomPlayerPrefs.SetBool("TutorialStarted", true); saved?.Invoke(); });

        /// <summary>
        /// Returns the first active object of type T, or null. The rewards tests rely on null to
        /// prove that a popup has closed.
        /// </summary>
        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
        static int Gold => Player.Instance.Gold;
        static ChestAndDailySettings Bonus => GameManager.Instance.Config.ChestAndDaily;
        static ChestConfiguration Chest => Bonus.GetChest("bonus_chest");
        /// <summary>
        /// Lists the names of the slot's active children only, so the assertions check that exactly
        /// one call to action is visible.
        /// </summary>
        static string[] Slot() => Find<BonusContainer>().transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();
        /// <summary>
        /// Puts the next daily gift two hours ahead, which reads as already claimed today.
        /// </summary>
        static void DailyClaimed() => CustomPlayerPrefs.SetDateTime("Daily", DateTime.Now.AddHours(2));
        /// <summary>
        /// Puts the bonus chest's opening time one hour ahead, so the chest is waiting.
        /// </summary>
        static void ChestWaits() => CustomPlayerPrefs.SetDateTime("Chest_bonus_chest", DateTime.Now.AddHours(1));

        [Fact]
        public void BonusSlotShowsOneCallToActionInOrder()
        {
            Start();
            // Priority runs daily gift, then chest, then super gift, then the wait timer. Each
            // step removes the higher candidate and runs 0.1 s so the slot refreshes.
            Assert.Equal(new[] { "DailyButton" }, Slot());
            DailyClaimed(); Run(0.1f);
            Assert.Equal(new[] { "ChestButton" }, Slot());
            ChestWaits(); Run(0.1f);
            Assert.Equal(new[] { "SuperGiftButton" }, Slot());
            Player.Instance.TryDobleGold(TimeSpan.FromHours(1)); Run(0.1f);   // the x2 gold gift is not offered now
            Assert.Equal(new[] { "WaitButton" }, Slot());
            // The chest was set one hour ahead and a few tenths of a second have passed, so the
            // countdown reads 00:59:5x, with any final digit accepted.
            Assert.Matches(@"^00:59:5\d\n to Chest$", TextOf("WaitText"));
            CustomPlayerPrefs.SetString("current_deal", "starter_pack");
            CustomPlayerPrefs.SetDateTime("current_deal_start", DateTime.Now);
            Run(0.1f);
            // A deal started now takes the slot over from the wait timer.
            Assert.Equal(new[] { "DealButton" }, Slot());
        }

        [Fact]
        public void ChestOpensAfterItsTimePaysTwiceByAdAndSavesItsNextTime()
        {
            Start(DailyClaimed);
            int gold = Gold;
            Assert.Equal("tapped ChestButton", Tap("ChestButton"));
            Run(4.5f);   // open animation 1 s, roulette clip 3 s
            var popup = Find<ChestPopup>();
            Assert.Equal(0, popup.Items[0].GetComponent<RectTransform>().anchoredPosition.x);   // the strip stops on the winner
            Assert.Equal(1, StatisticsManager.Instance.ChestsOpened);
            // Opening saves the next chest time as the full timer from now. The 10-second margin
            // absorbs the simulated time that passed during the animation.
            Assert.InRange(Chest.TimeToChest().TotalSeconds, Chest.Timer - 10, Chest.Timer);
            Tap("X2Button"); Run(0.5f);
            // The ad doubles the winnings: for a winning value of 300, gold rises by 600. Claiming
            // this way also closes the popup.
            Assert.Equal(gold + 2 * popup.WinningItem.Value, Gold);
            Assert.Null(Find<ChestPopup>());
        }

        [Fact]
        public void ChestWaitIsSkippedByAdAtMostOncePerTwoOpens()
        {
            Start(() => { DailyClaimed(); ChestWaits(); });
            // Removes the super gift from the slot, as in the ordering test, so the WaitButton is
            // shown.
            Player.Instance.TryDobleGold(TimeSpan.FromHours(1)); Run(0.1f);
            // Waits out the 4.5 s open sequence, then claims through the popup's handler.
            void OpenAndClaim() { Run(4.5f); Tap("ChestPopup.OnClickClaim"); Run(0.1f); }
            Tap("WaitButton"); Run(0.1f);
            Assert.NotNull(Find<BoostChestPopup>());
            Tap("OpenButton"); Run(0.5f);   // the ad plays, the chest opens at once
            Assert.Null(Find<BoostChestPopup>());
            OpenAndClaim();
            // Right after the ad skip, the next wait cannot be skipped. Tap reports the
            // non-interactable button instead of tapping it.
            Assert.Equal("WaitButton is not interactable", Tap("WaitButton"));
            // Moves the chest time one second into the past, so the chest is ready without an ad.
            CustomPlayerPrefs.SetDateTime("Chest_bonus_chest", DateTime.Now.AddSeconds(-1)); Run(0.1f);
            Tap("ChestButton"); OpenAndClaim();
            Assert.Equal(2, StatisticsManager.Instance.ChestsOpened);
            // After a second, normal opening the skip is offered again, which is the
            // at-most-once-per-two-opens rule.
            Assert.Equal("tapped WaitButton", Tap("WaitButton"));
        }

        [Fact]
        public void DailyGiftPaysDayOneAndMovesToTheNextDayAtMidnight()
        {
            Start();
            Tap("DailyButton"); Run(1.5f);
            var days = Find<DailyPopupNew>().DailyItemList.GetComponentsInChildren<DailyItemNew>();
            Assert.Equal(7, days.Length);
            // Only the first of the seven day items is marked as today.
            Assert.Equal(new[] { true, false }, days.Take(2).Select(d => d.IsToday));
            int gold = Gold;
            Tap("X2Button"); Run(0.5f);
            Assert.Equal(gold + 2 * Bonus.Daily.Days[0].Value, Gold);
            Assert.Equal(1, Bonus.Daily.CurrentDay);
            // The next prize is due at the next midnight, not 24 hours after the claim.
            Assert.Equal(DateTime.Today.AddDays(1), Bonus.Daily.NextPrizeDateTime());
            Assert.NotNull(Find("UnlockNextDayContainer"));   // the skip-a-day offer
        }

        [Fact]
        public void SkipDayByAdUnlocksTheNextDayOnceAndAFailedAdKeepsTheOffer()
        {
            Start();
            Tap("DailyButton"); Run(4f);
            Tap("ClaimButton");
            // With no network the ad cannot play, so the skip fails and the offer must survive.
            Engine.Reachability = NetworkReachability.NotReachable;
            Tap("NextDayButton"); Run(0.1f);
            Assert.False(Bonus.Daily.IsAlreadyUnlockDailyNextDay);
            Engine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Tap("NextDayButton"); Run(0.5f);
            Assert.True(Bonus.Daily.DailyAvailable());
            int gold = Gold;
            Tap("DailyPopupNew.OnClickClaimPrize"); Run(0.1f);
            // The unlocked day pays Days[1] once, without doubling, and moves the current day to
            // 2.
            Assert.Equal(gold + Bonus.Daily.Days[1].Value, Gold);
            Assert.Equal(2, Bonus.Daily.CurrentDay);
            Assert.Null(Find<DailyPopupNew>());   // the skip was used: the popup closes
            Assert.False(Bonus.Daily.IsAvailableUnlockNextDay);
        }

        [Fact]
        public void LastDailyDayGrantsItsCharacterWrapsToDayOneAndCloses()
        {
            // Day index 6 is the last of the seven days, so its claim grants the character and
            // wraps back to index 0.
            Start(() => CustomPlayerPrefs.SetInt("DailyCurrentDay", 6));
            Tap("DailyButton"); Run(1.5f);
            Tap("BigClaimButton"); Run(0.1f);
            Assert.True(GameManager.Instance.Config.GameSettings.GetCharacter("z_basketballer").Opened);
            Assert.Equal(0, Bonus.Daily.CurrentDay);
            Assert.Null(Find<DailyPopupNew>());
        }

        [Fact]
        public void WonBattlesAdvanceTodaysMissionsWhichAreClaimedThenTheGroup()
        {
            Start(() =>
            {
                CustomPlayerPrefs.SetInt("wins_number", 5);   // lifetime wins of earlier days
                // A rotation due tomorrow keeps the saved tier-0 stack in place for today instead
                // of rolling a new pack at boot.
                CustomPlayerPrefs.SetDateTime("daily_rotation", DateTime.Today.AddDays(1));
                CustomPlayerPrefs.SetInt("daily_missions_current_tier", 0);
                CustomPlayerPrefs.SetString("daily_missions_stack", "Win,Headshot,Fatality");
            });
            // The missions popup may open on its own at boot, so it is tapped only when it is
            // absent.
            if (Find<DailyQuestsPopup>() == null) Tap("DailyMissionButton");
            Run(0.1f);
            var win = Find<DailyQuestsPopup>().GetComponentsInChildren<QuestItemUI>().First(q => q.Quest.Type == DailyMission.MissionType.Win);
            // Shows 0/2 despite five saved lifetime wins, so only wins counted today advance the
            // mission.
            Assert.Equal("0/2", win.transform.Find("ProgressBar/Progress").GetComponent<Text>().text);
            Tap("DailyQuestsPopup.Close"); Run(0.1f);
            var rewards = PlayerRewardManager.Instance;
            rewards.IncWinsNumber(); rewards.IncWinsNumber(); rewards.IncHeadshotNumber(); rewards.IncFatalityNumber();
            Tap("DailyMissionButton"); Run(0.1f);
            int gold = Gold;
            for (int i = 0; i < 3; i++) Tap("ClaimButton");
            // The three mission rewards total 350, and the group's Collect then brings the total
            // to 850, adding 500.
            Assert.Equal(gold + 100 + 100 + 150, Gold);
            Tap("CollectButton"); Run(0.1f);
            Assert.Equal(gold + 850, Gold);
            Assert.True(GameManager.Instance.Config.DailyMissionsSettings.GetActualTier().IsClaimed);
            // Once the group is claimed, the menu's mission button is no longer active.
            Assert.Null(Find("DailyMissionButton"));
        }

        [Fact]
        public void NewPackAfterMidnightForThePlayersTier()
        {
            Start(() =>
            {
                CustomPlayerPrefs.SetInt("MatchesCount", 10);
                // A rotation due today is rolled at boot. It clears the saved claims and today's
                // wins and moves the next rotation to tomorrow.
                CustomPlayerPrefs.SetDateTime("daily_rotation", DateTime.Today);
                CustomPlayerPrefs.SetInt("daily_wins_number", 3);
                CustomPlayerPrefs.SetBool("is_daily_mission_Win_claimed", true);
                CustomPlayerPrefs.SetBool("is_daily_missions_claimed", true);
            });
            var settings = GameManager.Instance.Config.DailyMissionsSettings;
            var tier = settings.GetActualTier();
            // The saved 10 matches select tier 1, whose pack of 4 missions is drawn from the
            // tier's own mission types.
            Assert.Equal(1, settings.CurrentTier);
            Assert.Equal(4, tier.DailyMissions.Count);
            Assert.All(tier.DailyMissions, m => Assert.Contains(tier.Missions, t => t.Type == m.Type));
            Assert.False(tier.IsClaimed);
            Assert.DoesNotContain(tier.Missions, m => m.IsClaimed);
            Assert.Equal(0, PlayerRewardManager.Instance.GetWinsNumber(true));
            Assert.Equal(DateTime.Today.AddDays(1), PlayerRewardManager.Instance.DailyRotation);
        }

        [Fact]
        public void ReachedAchievementIsAnnouncedPaidOnceAndListed()
        {
            Start(() => CustomPlayerPrefs.SetInt("Gold", 4900));
            // Gold goes from 4900 to 5000, which reaches the gold achievement. After 2.1 s its
            // announcer has paid its 100 on top, giving 5100.
            Player.Instance.AddGold(100); Run(2.1f);
            var announcer = Find<GotAchivementAnnouncer>();
            Assert.Equal("AchivementAnnouncersContainer", announcer.transform.parent.name);
            Assert.Equal("+100", announcer.CoinsText.text);
            Assert.Equal(5100, Gold);
            Run(5);
            Assert.Null(Find<GotAchivementAnnouncer>());
            // Gold is unchanged after the announcer leaves, so the achievement paid only once.
            Assert.Equal(5100, Gold);
            Tap("RewardsButton"); Run(0.1f);
            Assert.Equal("1/7", Find<PlayerRewardsScreen>().AchivementsNumberText.text);
            Assert.Equal(7, Find<PlayerRewardsScreen>().RewardsContextContainer.transform.childCount);
            var streak = Object.FindObjectsOfType<PlayerRewardTemplate>().First(t => t.Reward.Name == "win_streak");
            Assert.True(streak.ProgressImage.gameObject.activeSelf);
        }

        [Fact]
        public void RewardsAreReachedAtTheirThresholdsAndAfterTheirDependencies()
        {
            Start(() => { CustomPlayerPrefs.SetInt("Gold", 4999); CustomPlayerPrefs.SetInt("WinStreakNumber", 5); });
            PlayerReward Reward(string name) => GameManager.Instance.PlayerRewards.List.First(r => r.Name == name);
            Assert.False(Reward("gold_collector").IsReachable());
            // The streak of 5 is saved, but the reward also depends on the first win.
            Assert.False(Reward("win_streak").IsReachable());   // needs the first win
            // One gold brings 4999 to the 5000 threshold, and one win meets the streak reward's
            // dependency.
            Player.Instance.AddGold(1);
            PlayerRewardManager.Instance.IncWinsNumber();
            Assert.True(Reward("gold_collector").IsReachable());
            Assert.True(Reward("win_streak").IsReachable());
        }

        [Fact]
        public void SuperGiftStepPaysAfterTheAdAndIsSaved()
        {
            Start(() => { DailyClaimed(); ChestWaits(); });
            Tap("SuperGiftButton"); Run(0.1f);
            int gold = Gold;
            Tap("Step0");
            // A step pays nothing on the tap itself, only after the ad has run during the next 0.5
            // s.
            Assert.Equal(gold, Gold);
            Run(0.5f);
            Assert.Equal(gold + ((GoldGiftData)SuperGiftPopup.GetItems()[0]).GoldNumber, Gold);
            Assert.Equal(1, StatisticsManager.Instance.SuperGiftStepNumber);
            // After step 0 is paid only the second step can be pressed, and the popup can still be
            // closed.
            Assert.Equal(new[] { false, true, false }, Find<SuperGiftPopup>().Buttons.Select(b => b.interactable));
            Assert.True(Find<SuperGiftPopup>().transform.Find("CloseButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void ChestPickFollowsTheWeights()
        {
            Start();
            var chest = Bonus.GetChest("first_chest");
            var picks = Enumerable.Range(0, 200).Select(_ => chest.GetItems()).ToList();
            Assert.All(picks, items => Assert.Equal(3, items.Count));
            Assert.DoesNotContain(picks, items => items[0].Value == 1000);   // weight 0
            // With weight 70 of 100 over 200 picks, about 140 should lead with 300. The range
            // allows 30 either way.
            Assert.InRange(picks.Count(items => items[0].Value == 300), 110, 170);   // weight 70 of 100
        }
    }
}
