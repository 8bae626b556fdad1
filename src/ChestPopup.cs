/*
 * Runs the roulette for a chest reward. CreateChestItems places one roulette item per configured
 * chest item side by side and makes the first one the winner. Update scrolls the row by
 * AnimationValue and wraps items around. FinishRoulette rewards the winner, records stats and
 * analytics, and picks the claim buttons. Claiming gives the item, doubled through a rewarded
 * video for gold if chosen, then closes the popup and raises OnFinished.
 */
using System;
using System.Collections.Generic;
using EasyMobile;
using UnityEngine;

public class ChestPopup : MonoBehaviour
{
    public GameObject RouletteItemPrefab;
    public GameObject RouletteCharacterItemPrefab;
    public GameObject RouletteContainer;

    public ChestConfiguration ChestConfiguration;

    public List<RouletteItem> Items;

    public ItemConfiguration WinningItem;
    private GameObject _winningItemObject;

    public string Place;

    public GameObject x2Button;
    public GameObject claimButton;
    public GameObject bigClaimButton;
    
    /// <summary>
    /// Starts with an empty handler, so ClosePopup can raise it without a null check.
    /// </summary>
    public event Action OnFinished = () => { };
    
    public float AnimationValue;
    
    private RectTransform _rectTransform;
    /// <summary>
    /// Row width in pixels, that is item count times item width, as set by CreateChestItems.
    /// </summary>
    private float _fullWidth = 100;
    
    protected void InitButtons()
    {
        // Only gold rewards offer doubling, and only with a ready rewarded ad or in the editor;
        // the plain claim button then appears after the configured skip timeout.
        if (WinningItem.ItemType == ItemType.Gold)
        {
            if (GameAdManager.IsRewardedAdReady() || ApplicationPlatform.IsEditor())
            {
                bigClaimButton.gameObject.SetActive(false);
                claimButton.gameObject.SetActive(false);
                x2Button.gameObject.SetActive(true);

                Invoke(nameof(ClaimButtonShowTimer), Singleton<GameManager>.Instance.Config.GameSettings.SkipButtonTimeout);
                return;
            }
        }
        
        bigClaimButton.gameObject.SetActive(true);
        claimButton.gameObject.SetActive(false);
        x2Button.gameObject.SetActive(false);
    }

    protected void ClaimButtonShowTimer()
    {
        bigClaimButton.gameObject.SetActive(false);
        claimButton.gameObject.SetActive(true);
    }
    
    private void OnEnable()
    {
        GameAdManager.UnmuteGame();
        
        UI.ToggleUI(this.gameObject, true);
        GetComponent<Canvas>().worldCamera = Camera.main;
        
        // All three buttons stay hidden until FinishRoulette chooses which ones to show.
        bigClaimButton.gameObject.SetActive(false);
        claimButton.gameObject.SetActive(false);
        x2Button.gameObject.SetActive(false);
        
        Singleton<GameManager>.Instance.ToggleCharacterShowcase(false);
    }

    public void CreateChestItems()
    {
        _rectTransform = GetComponent<RectTransform>();

        var items = ChestConfiguration.GetItems();

        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var prefab = item.ItemType == ItemType.Character ? RouletteCharacterItemPrefab : RouletteItemPrefab;
            
            var itemObject = Instantiate(prefab, RouletteContainer.transform);

            var rowItem = itemObject.GetComponent<RouletteItem>();
            var itemRect = itemObject.GetComponent<RectTransform>();

            rowItem.Init(item, i == 0);

            if (i == 0)
            {
                // The first configured item is always the winner.
                WinningItem = item;
                _winningItemObject = itemObject;
            }
            
            itemRect.anchoredPosition = new Vector2(i * itemRect.sizeDelta.x, 0);
            
            Items.Add(rowItem);
        }
        
        // Needs at least one item of equal width; e.g. 10 items of 200 px give a 2000 px row.
        _fullWidth = Items.Count * Items[0].GetComponent<RectTransform>().sizeDelta.x;

        _rectTransform.sizeDelta = new Vector2(_fullWidth, _rectTransform.sizeDelta.y);

    }

    public void FinishRoulette()
    {
        if (WinningItem.ItemType == ItemType.Gold)
        {
            Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RouletteGold);
        }
        else
        {
            Singleton<SoundManager>.Instance.PlayEffect(SoundManager.Effects.RouletteCharacter);
        }
           
        _winningItemObject.GetComponent<RouletteItem>().Reward();
        
        Singleton<StatisticsManager>.Instance.ChestsOpened++;
        
        Singleton<AnalyticsManager>.Instance.ChestOpenedEvent(
            new ChestOpenEventParams{ Place = Place, Reward = WinningItem.RealName, Value = WinningItem.Value}
            );
        
        ChestConfiguration.ChestOpened();
        
        InitButtons();
    }

    public void Give2XGoldReward(bool success)
    {
        // The first grant happens whatever the ad result, so a failed ad still yields the single
        // reward and a successful one adds a second grant.
        WinningItem.GiveToPlayer();
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
        
        if (!success)
        {
            ClosePopup();
            return;
        }

        WinningItem.GiveToPlayer();
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
        
        ClosePopup();
    }
    
    public void OnClickClaim()
    {
        WinningItem.GiveToPlayer();
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();
        
        ClosePopup();
    }

    public void OnClickClaimX2()
    {
        UI.ToggleUI(this.gameObject, false);
        
        if (ApplicationPlatform.IsEditor())
        {
            Give2XGoldReward(true);
        }
        else
        {
            GameAdManager.ShowVideoForReward(Give2XGoldReward, AdLocation.ItemStore, "2x claim roulette", (isSuccess) =>
            {
                // Turns the popup's UI back on after the video closes, whatever its result.
                UI.ToggleUI(this.gameObject, true);
            });
        }
    }

    public void ClosePopup()
    {
        OnFinished();
        
        Singleton<GameManager>.Instance.ToggleCharacterShowcase(true);
        
        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    private void Update()
    {
        var anchor = AnimationValue;
        
        // Raises a negative value by whole units until it is non-negative, e.g. -0.3 becomes 0.7;
        // positive values are unchanged.
        while (anchor < 0)
        {
            anchor++;
        }
 
        for (var i = 0; i < Items.Count; i++)
        {
            var row = Items[i];
            var rt = row.GetComponent<RectTransform>();
            
            // Each item sits at the row offset plus its slot, and an item past half the row moves
            // back one row length, twice if needed. E.g. with 4 items of 100 px and anchor 0.7,
            // item 0 lands at 280, which is above 200, so it moves to -120.
            rt.anchoredPosition = new Vector2(_fullWidth * (anchor) + rt.sizeDelta.x * i, 0);

            if (rt.anchoredPosition.x > _fullWidth / 2)
            {
                rt.anchoredPosition = new Vector2(_fullWidth * (anchor) + rt.sizeDelta.x * (i - Items.Count), 0);
            }
            
            if (rt.anchoredPosition.x > _fullWidth / 2)
            {
                rt.anchoredPosition = new Vector2(_fullWidth * (anchor) + rt.sizeDelta.x * (i -2*Items.Count), 0);
            }
        }
    }
}
