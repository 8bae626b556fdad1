/*
 * Shows the daily missions popup. On every enable it resets the daily reward parameters and gets
 * the current tier. With no tier it raises OnClaimReward and closes at once; otherwise it shows
 * the tier's progress, gold reward and one quest panel per mission. Panels are created on the
 * first showing and updated in place afterward, and a quest claim refreshes the main reward
 * display. Claiming the main reward grabs the tier, raises OnClaimReward, closes the popup and
 * reports analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DailyQuestsPopup : MonoBehaviour
{
    [Header("Quests Components")] [SerializeField]
    private GameObject _questItemPrefab;

    [SerializeField] private Transform _questItemsParent;

    [Header("Daily Mission Result Components")] [SerializeField]
    private Text _dailyMissionAwardText;

    [SerializeField] private Text _dailyMissionProgressText;
    [SerializeField] private GameObject _dailyProgressObject;
    [SerializeField] private GameObject _dailyCollectButtonObject;
    
    public UnityEvent OnClaimReward;
    
    protected DailyMissionsTier Tier;

    private void OnEnable()
    {
        ShowPopup();
    }

    private void ShowPopup()
    {
        Singleton<PlayerRewardManager>.Instance.ResetDailyParameters();

        var settings = Singleton<GameManager>.Instance.Config.DailyMissionsSettings;
        Tier = settings.GetActualTier();

        if (Tier == null)
        {
            OnClaimReward.Invoke();
            Close();
        }
        else
        {
            DisplayDailyMission();
        }
    }

    private void DisplayDailyMission()
    {
        DisplayDailyMissionProgress();
        DisplayDailyMissionAward();
        DisplayMissions();
    }

    private void DisplayDailyMissionAward()
    {
        var isGrabbed = Tier.IsClaimedAllMissions();
        
        // The collect button replaces the progress display only once every mission is claimed.
        _dailyCollectButtonObject.SetActive(isGrabbed);
        _dailyProgressObject.SetActive(!isGrabbed);
        _dailyMissionAwardText.text = Tier.GoldRewards.ToString();
    }

    private void DisplayDailyMissionProgress()
    {
        _dailyMissionProgressText.text = $"{Tier.GetProgress()}/{Tier.DailyMissions.Count}";
    }

    private void DisplayMissions()
    {
        // Existing children are panels from an earlier showing, so they are refreshed instead of
        // duplicated; this requires at least as many missions as panels.
        if (_questItemsParent.childCount > 0)
        {
            UpdateMissions(Tier.DailyMissions);
        }
        else
        {
            SpawnNewMissions(Tier.DailyMissions);
        }
    }

    private void SpawnNewMissions(List<DailyMission> missions)
    {
        for (var i = 0; i < missions.Count; i++)
        {
            var quest = missions[i].Fabric();
            
            InstantiateQuestPanel(quest);
        }
    }

    private void UpdateMissions(List<DailyMission> missions)
    {
        var childCount = _questItemsParent.childCount;
        for (var i = 0; i < childCount; i++)
        {
            var quest = missions[i].Fabric();
            var item = _questItemsParent.GetChild(i).GetComponent<QuestItemUI>();
            
            item.UpdateQuest(quest);
        }
    }

    private void InstantiateQuestPanel(DailyMission quest)
    {
        var item = Instantiate(_questItemPrefab, _questItemsParent).GetComponent<QuestItemUI>();
        item.DisplayQuest(quest);
        // A quest claim re-checks the tier, so claiming the last mission switches the popup to the
        // collect button.
        item.OnClaim.AddListener(() => DisplayDailyMissionAward());
    }

    public void OnClaimMainReward()
    {
        Tier.Grab();
        OnClaimReward.Invoke();
        Close();
        // Tier index and actual tier are read after Grab, so analytics receive the state after
        // claiming.
        var tierIndex = Singleton<GameManager>.Instance.Config.DailyMissionsSettings.CurrentTier;
        Singleton<AnalyticsManager>.Instance.OnDailyMissionsClaimed(tierIndex, Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier());
    }

    public void Close()
    {
        Destroy(gameObject);
    }
}
