/*
 * Drives the host console through its command-line entry point. Each test boots a returning player
 * onto the main menu, then feeds whole command lines (tap, wait, resume) and checks the collected
 * log and the popups that result.
 */
using System.IO;
using System.Linq;
using EasyMobile;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The console's `tap <ObjectName>#<n>` and `resume` (`pause`: ShopTests).</summary>
    public class HostTests : GameTest
    {
        // A returning player on the main menu, as the console would start.
        void Start() => Boot(6, () => { CustomPlayerPrefs.SetBool("TutorialStarted", true); CustomPlayerPrefs.SetBool("FirstRun", false); });

        /// <summary>
        /// Splits on single spaces, so each word becomes one argument. Console output is thrown
        /// away, and results are read from the log and the scene instead.
        /// </summary>
        static void Execute(string line) => Host.Program.Execute(line.Split(' '), TextWriter.Null);

        [Fact]
        public void TapNthBuysTheShopsThirdItemAndTheOfferwallShowsItsError()
        {
            Start();
            Execute("tap GoldContainer");
            Execute("wait 0.1");
            // The #3 suffix picks the third object named BuyButton. The unpaid purchase is only
            // logged and opens no MessagePopup, while #7 below does open one.
            Execute("tap BuyButton#3");
            Execute("wait 0.1");
            Assert.Contains("InAppPurchasing: purchase of gold_pack_2 answered unpaid", Log);
            Assert.Null(Object.FindObjectOfType<MessagePopup>());
            Execute("tap BuyButton#7");
            Assert.Equal("Reward ad is not available now", Object.FindObjectOfType<MessagePopup>().Message.text);
        }

        [Fact]
        public void ResumeOnTheMainMenuShowsTheVipOffer()
        {
            Start();
            Execute("resume");
            Assert.Contains(Log, l => l.StartsWith("Amplitude logEvent Show VIP screen {place: return"));
        }
    }
}
