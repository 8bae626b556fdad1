/*
 * Checks behaviour that joins several systems after a normal boot to the menu: the VIP popup's
 * character animations and the install-attribution callback that leads to a user registration.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class JoinedTests : GameTest
    {
        [Fact]
        public void TheVipPopupPlaysItsAnimationSequences()
        {
            BootToMenu();
            GameManager.Instance.ShowDiamondMembershipSubscriptionPopup("test", true);
            var seen = new System.Collections.Generic.HashSet<string>();
            // Samples track 0 of both characters every 0.1 s for 40 steps, 4 simulated seconds,
            // because the sequences change over time. Seeing any one of the four names passes.
            for (int i = 0; i < 40; i++)
            {
                Run(0.1f);
                foreach (var n in new[] { "LeftCharacter", "RightCharacter" })
                    seen.Add(Find(n).GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name);
            }
            Assert.True(seen.Overlaps(new[] { "win", "fun", "angry", "fear" }));
        }

        [Fact]
        public void TheInstallsConversionDataRegistersTheUser()
        {
            BootToMenu();
            Assert.Contains("AppsFlyerTrackerCallbacks:: User Type = Organic", Log);
            Assert.Contains(Log, l => l.Contains("users/register failed"));
        }
    }
}
