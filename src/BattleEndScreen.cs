/*
 * Runs the second-chance countdown after a defeat: the player can watch a rewarded ad or pay gold
 * to continue, and otherwise the battle ends when the timer runs out or the ad fails. Each outcome
 * is logged as a SecondChanceEvent and then sent to BattleManager when one is instantiated, or
 * else to the scene's DucksManager. ShowSecondChance sets the timer that Update counts down.
 */
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;


public class BattleEndScreen : MonoBehaviour {
    public Text CounterText;
    private float _timer;
    /// <summary>
    /// True while a rewarded video is on screen; Update stops the countdown then, so the player is
    /// not timed out during the ad.
    /// </summary>
    private bool _showing_ad = false;
    public bool AllowBuySecondChance = true;

	// Use this for initialization
	void Start () {
        gameObject.SetActive(false);
	}

    public void ShowSecondChance()
    {
        gameObject.SetActive(true);

        // The timeout comes from the game settings and is counted down in Update using
        // Time.deltaTime.
        _timer = GameManager.Instance.Config.GameSettings.SecondChanceTimeout;
    }

    public void WatchAd()
    {
        // Disables the screen's UI while the ad plays; the ad's close callback turns it back on.
        UI.ToggleUI(this.gameObject, false);

        // In the editor no ad is shown and the second chance is granted at once.
        if (ApplicationPlatform.IsEditor())
        {
            this.GiveSecondChance(true);
        }
        else
        {
            this._showing_ad = true;
            GameAdManager.ShowVideoForReward((success) =>
            {
                GiveSecondChance(success);
            }, AdLocation.GameOver, "second chance", (result) =>
            {
                UI.ToggleUI(this.gameObject, true);
            });
        }
    }

    public void BuySecondChance()
    {
        // SecondsLeft rounds the remaining time up, so 3.2 seconds left is logged as 4.
        SecondChanceEventParams secondChanceEvent = new SecondChanceEventParams()
        {
            ForGold = true,
            ForAd = false,
            TimedOut = false,
            SecondsLeft = Mathf.CeilToInt(_timer)
        };

        AnalyticsManager.Instance.SecondChanceEvent(secondChanceEvent);

        BuyEventParams buyEvent = new BuyEventParams()
        {
            BuyType = BuyType.Gold,
            Place = "second_chance",
            ProductName = "second_chance",
            Cost = GameManager.Instance.Config.GameSettings.SecondChanceGoldPrice
        };

        AnalyticsManager.Instance.BuyEvent(buyEvent);

        // The amount removed is the same setting that was logged as the purchase cost above.
        Player.Instance.RemoveGold(GameManager.Instance.Config.GameSettings.SecondChanceGoldPrice);

        // The battle manager is used when it exists; otherwise the second chance goes to the
        // DucksManager found in the scene.
        if (BattleManager.Instance != null && BattleManager.Instantiated)
        {
            BattleManager.Instance.GiveSecondChance();
        }
        else
        {
            FindObjectOfType<DucksManager>().GiveSecondChance();
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Editor context-menu entries that trigger either ad outcome without playing a video.
    /// </summary>
    [ContextMenu("Test Second Chance: false")]
    void TestSecondChanceFalse()
    {
        GiveSecondChance(false);
    }

    [ContextMenu("Test Second Chance: true")]
    void TestSecondChanceTrue()
    {
        GiveSecondChance(true);
    }

    public void GiveSecondChance(bool success)
    {
        // Clears the ad flag so the countdown in Update can resume.
        this._showing_ad = false;

        // A failed ad counts as a surrender that did not time out.
        if (!success)
        {
            Surrender(false);
        }
        else
        {
            SecondChanceEventParams secondChanceEvent = new SecondChanceEventParams()
            {
                ForGold = false,
                ForAd = true,
                TimedOut = false,
                SecondsLeft = Mathf.CeilToInt(_timer)
            };

            AnalyticsManager.Instance.SecondChanceEvent(secondChanceEvent);

            if (BattleManager.Instance != null && BattleManager.Instantiated)
            {
                BattleManager.Instance.GiveSecondChance();
            }
            else
            {
                FindObjectOfType<DucksManager>().GiveSecondChance();
            }

            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ends the game as a loss and logs whether this happened because the timer ran out.
    /// </summary>
    public void Surrender(bool timed_out = false)
    {
        SecondChanceEventParams secondChanceEvent = new SecondChanceEventParams()
        {
            ForGold = false,
            ForAd = false,
            TimedOut = timed_out,
            SecondsLeft = Mathf.CeilToInt(_timer)
        };

        AnalyticsManager.Instance.SecondChanceEvent(secondChanceEvent);

        if (BattleManager.Instance != null && BattleManager.Instantiated)
        {
            BattleManager.Instance.EndGame(false);
        }
        else
        {
            FindObjectOfType<DucksManager>().EndGame();
        }

        gameObject.SetActive(false);
    }

	// Update is called once per frame
	void Update () {
        // The countdown advances only while time remains and no ad is showing. The label shows
        // whole seconds rounded up, so 0.4 shows as 1.
        if (_timer > 0 && !_showing_ad)
        {
            _timer -= Time.deltaTime;
            CounterText.text = string.Format("{0}", Mathf.CeilToInt(_timer));
        }

        // Once the timer reaches zero, the game is surrendered as timed out.
        if (_timer <= 0)
        {
            Surrender(true);
        }
	}
}
