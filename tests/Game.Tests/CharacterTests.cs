/*
 * Exercises the character selection screen and the rules for unlocking characters: paging, the
 * showcase animation, buying with gold, money or rewarded ads, the try-ad match, starting a
 * battle, and the Opened flag. Select boots to the menu, taps Play and pages the scroll to the
 * named character, then returns its CharacterData from the config, so most facts begin with that
 * character selected. The small lookup properties are expression-bodied, so they find the live
 * screen, showcase and list items again on every access.
 */
using System;
using System.Linq;
using EasyMobile;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Game.Tests
{
    public class CharacterTests : GameTest
    {
        /// <summary>
        /// The screen is read through the menu's Instance each time, so it is the one that is
        /// currently open.
        /// </summary>
        CharacterSelectionScreen Screen => Menu<CharacterSelectionScreen>.Instance;
        static CurrentCharacterShowcase Showcase => UnityEngine.Object.FindObjectOfType<CurrentCharacterShowcase>();
        /// <summary>
        /// The animation name is read from the showcase's current Spine skeleton, which is looked
        /// up fresh on each read.
        /// </summary>
        static string Animation => Showcase.SpineController.GetComponent<SkeletonAnimation>().AnimationName;
        static CharacterData Character(string name) => GameManager.Instance.Config.GameSettings.GetCharacter(name);
        static string Label(Button b) => b.GetComponentInChildren<Text>().text;
        /// <summary>
        /// First throws if no item in the scroll holds a character with that name.
        /// </summary>
        CharacterListItem Item(string name) =>
            Screen.CharactersScroll.ChildObjects.Select(p => p.GetComponent<CharacterListItem>()).First(i => i.Character.Name == name);

        /// <summary>Boots to the menu, opens the character selection from the Play button and pages to the character.</summary>
        CharacterData Select(string name)
        {
            // The half-second run after Play gives the selection screen time to open before it is
            // paged.
            BootToMenu();
            Tap("PlayButton");
            Run(0.5f);
            // Paging to the item's page is what selects that character on the screen.
            Screen.CharactersScroll.ChangePage(Item(name).PageNumber);
            Run(0.1f);
            return Character(name);
        }

        [Fact]
        public void PagingSelectsTheCharacterAndTheShowcaseFollows()
        {
            Select("z_rastaman");
            var shown = Showcase.SpineController;
            // Log position before the tap, so only exceptions raised by the paging are checked.
            int from = Log.Count;
            Tap("RightArrow");
            Run(0.1f);
            var item = Screen.CharactersScroll.ChildObjects[1].GetComponent<CharacterListItem>();
            // The character on page 1 becomes the current character and is saved under the
            // Character key.
            Assert.Same(item.Character, Player.Instance.CurrentCharacter);
            Assert.Equal(item.Character.Name, PlayerPrefs.GetString("Character"));
            // Unity's == treats a destroyed object as null, so the old Spine controller has been
            // destroyed and a new one is shown.
            Assert.True(shown == null && Showcase.SpineController != null);
            Assert.True(item.TextBG.gameObject.activeSelf);
            Assert.False(Screen.PlayCharacterButtons.activeSelf);
            Assert.DoesNotContain(Log.Skip(from), l => l.StartsWith("Exception"));
        }

        [Fact]
        public void ShowcasePlaysTheEndOfMatchAnimationOnceAndIdleTap()
        {
            BootToMenu();
            Run(1.5f);
            // Tapping the character switches the showcase to the idle_tap animation.
            Tap("CharacterButton");
            Assert.Equal("idle_tap", Animation);
            // With StartWithAnimation set, the next UpdateCharacter(true) plays lose.
            Showcase.StartWithAnimation = "lose";
            Showcase.UpdateCharacter(true);
            Assert.Equal("lose", Animation);
            // A second call plays shop, so the start animation is used only once.
            Showcase.UpdateCharacter(true);
            Assert.Equal("shop", Animation);
        }

        [Fact]
        public void GoldBuysTheCharacterOnlyWhenThereIsEnough()
        {
            var drunkie = Select("z_drunkie");
            // The drunkie costs 3000 and the player has 1600, so the tap leaves it closed, keeps
            // the gold and opens the IAP screen titled Not enough gold!
            Assert.Equal("3000", Label(Screen.BuyWithGoldButton));
            Assert.Equal("ClosedBG", Item("z_drunkie").BG.sprite.name);
            Tap("BuyWithGoldButton");
            Run(0.1f);
            Assert.False(drunkie.Opened);
            Assert.Equal(1600, Player.Instance.Gold);
            Assert.Equal("Not enough gold!", Menu<IAPScreen>.Instance.IAPTitle.text);
            Tap("IAPScreen.OnBackPressed");
            Run(0.1f);

            // With 3500 gold the same tap opens the character and leaves 3500 − 3000 = 500.
            Player.Instance.Gold = 3500;
            Tap("BuyWithGoldButton");
            // The purchase takes effect within the tap itself, since no frame runs before these
            // checks.
            Assert.True(drunkie.Opened);
            Assert.Equal(500, Player.Instance.Gold);
            Assert.Contains("Amplitude logEvent Buy {type currency: gold, cost: 3000, item: z_drunkie}", Log);
            Assert.Equal("OpenedBG", Item("z_drunkie").BG.sprite.name);
            Assert.True(Screen.PlayCharacterButtons.activeSelf);
        }

        [Fact]
        public void MoneyPurchaseIsRefusedUnlessPaid()
        {
            // A money-only character keeps the gold button visible but disabled, with the Only for
            // money label, while the money button shows its price.
            var pirat = Select("z_pirat");
            Assert.True(Screen.BuyWithGoldButton.gameObject.activeSelf);
            Assert.Equal("Only for money", Label(Screen.BuyWithGoldButton));
            Assert.False(Screen.BuyWithGoldButton.interactable);
            Assert.Equal("$1.99", Label(Screen.BuyWithMoneyButton));

            // Without TestPayNext the purchase is answered unpaid: one message is queued while it
            // is pending, it is gone 0.2 s later, and the character stays locked.
            Tap("BuyWithMoneyButton");
            Assert.Single(GameManager.Instance.Messages);
            Run(0.2f);
            Assert.Contains("InAppPurchasing: purchase of z_pirat answered unpaid", Log);
            Assert.Empty(GameManager.Instance.Messages);
            Assert.False(pirat.Opened);

            // TestPayNext makes the next purchase answer paid, which opens the character and plays
            // the Purchase sound.
            InAppPurchasing.TestPayNext = true;
            Tap("BuyWithMoneyButton");
            Run(0.2f);
            Assert.True(pirat.Opened);
            Assert.Contains("Play Sound: Purchase", Log);
        }

        [Fact]
        public void RewardedAdsOpenTheCharacterAtItsCount()
        {
            var punk = Select("z_punk");
            int from = Log.Count;
            // Each of the three ads is a tap plus 0.2 s of running; the punk must stay locked
            // until the third.
            for (int i = 1; i <= 3; i++)
            {
                Assert.False(punk.Opened);
                Tap("BuyWithAdsButton");
                Run(0.2f);
                // The label is checked only while the character is still locked, reading 1/3 ADS
                // and then 2/3 ADS.
                if (i < 3) Assert.Equal(i + "/3 ADS", Label(Screen.BuyWithAdsButton));
            }
            Assert.True(punk.Opened);
            Assert.Equal(3, punk.AdsWatched);
            Assert.True(Screen.PlayCharacterButtons.activeSelf);
            Assert.DoesNotContain(Log.Skip(from), l => l.StartsWith("Exception"));
        }

        [Fact]
        public void PlayStartsTheSelectedModeWithTheCharacter()
        {
            var rastaman = Select("z_rastaman");
            // The button is pressed directly; PlayerA must be the very CharacterData that was
            // selected, not a copy.
            Screen.PlayButton.GetComponent<Button>().Press();
            Assert.Same(rastaman, BattleConfiguration.Instance.PlayerA);
            Assert.Equal(BattleTypeEnum.Battle, BattleConfiguration.Instance.BattleType);
        }

        [Fact]
        public void TryAdPlaysAMatchWithTheLockedCharacterAndCountsTowardItsAds()
        {
            var punk = Select("z_punk");
            // The try ad starts a match with the locked punk as PlayerA and counts as one of its
            // ads without opening it.
            Tap("TryButton");
            Run(0.2f);
            Assert.Same(punk, BattleConfiguration.Instance.PlayerA);
            Assert.Equal(1, punk.AdsWatched);
            Assert.False(punk.Opened);
        }

        [Fact]
        public void OpenedFollowsPurchaseOfferSuperGiftAndSubscription()
        {
            BootToMenu();
            var samurai = Character("z_samurai");
            Assert.False(samurai.Opened);
            // Forcing the membership opens the VIP character with no purchase.
            StatisticsManager.Instance.IsForceDiamondMembershipSubscribed = true;
            Assert.True(samurai.Opened);
            Assert.Equal("For VIP users", samurai.OpenTypeAsString());

            var pirat = Character("z_pirat");
            // An offer and a super gift each open the character for the given span; once both are
            // cleared, Restore leaves it locked.
            pirat.OpenByOffer(TimeSpan.FromHours(1));
            Assert.True(pirat.Opened);
            pirat.ClearOffer();
            pirat.OpenBySuperGift(TimeSpan.FromHours(1));
            Assert.True(pirat.Opened);
            pirat.ClearSuperGift();
            pirat.Restore();
            Assert.False(pirat.Opened);

            // After a paid purchase, Restore opens the character again.
            InAppPurchasing.TestPayNext = true;
            InAppPurchasing.Purchase("z_pirat");
            Run(0.1f);
            pirat.Restore();
            Assert.True(pirat.Opened);

            // At the boot balance of 1600 neither character can be bought with gold; the drunkie
            // becomes buyable at exactly its 3000 price.
            Assert.False(Character("z_punk").CanBeBoughtWithGold());
            Assert.False(Character("z_drunkie").CanBeBoughtWithGold());
            Player.Instance.Gold = 3000;
            Assert.True(Character("z_drunkie").CanBeBoughtWithGold());
        }
    }
}
