/*
 * Shows one daily-quest row. DisplayQuest fills the description, gold reward and progress, while
 * UpdateQuest refreshes only the progress and state objects. Claiming grabs the quest, raises
 * OnClaim, updates the row and reports analytics.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestItemUI : MonoBehaviour
{
   [Header("Texts")] [SerializeField] private Text _questDescriptionText;
   [SerializeField] private Text _questAwardText;
   [SerializeField] private Text _questProgressText;

   [Header("Images")] [SerializeField] private Image _questProgressFillingImage;

   [Header("Game Objects")] [SerializeField]
   private GameObject _questProgressObject;

   [SerializeField] private GameObject _collectAwardObject;
   [SerializeField] private GameObject _completeObject;

   public DailyMission Quest;
   public UnityEvent OnClaim;
   public void DisplayQuest(DailyMission quest)
   {
      Quest = quest;

      DisplayQuestInfo();
      DisplayQuestProgress();
      DisplayQuestProgressObjects();
   }

   public void UpdateQuest(DailyMission quest)
   {
      Quest = quest;
      DisplayQuestProgress();
      DisplayQuestProgressObjects();
   }
   
   public void OnClickClaim()
   {
      Quest.Grab();
      // OnClaim is raised after Grab, so listeners see the claimed state.
      OnClaim.Invoke();
      DisplayQuestProgressObjects();
      var tierIndex = Singleton<GameManager>.Instance.Config.DailyMissionsSettings.CurrentTier;
      Singleton<AnalyticsManager>.Instance.OnDailyMissionClaimed(tierIndex, Singleton<GameManager>.Instance.Config.DailyMissionsSettings.GetActualTier(), Quest);
   }
   
   private void DisplayQuestInfo()
   {
      _questAwardText.text = Quest.RewardGoldNumber.ToString();
      _questDescriptionText.text = Quest.GetDescriptions();
   }

   private void DisplayQuestProgress()
   {
      var number = Quest.GetNumber();
      var total = Quest.TotalNumber;
      
      _questProgressText.text = $"{number}/{total}";
      // The fill is the completed fraction, e.g. 3 of 4 gives 0.75.
      _questProgressFillingImage.fillAmount = (float)number / total;
   }
   
   private void DisplayQuestProgressObjects()
   {
      // A completed quest shows the collect object instead of the progress bar; once it is
      // claimed, only the complete object shows.
      _questProgressObject.SetActive(!Quest.IsCompleted());
      _collectAwardObject.SetActive(Quest.IsCompleted());
      _completeObject.SetActive(false);
      
      if (Quest.IsClaimed)
      {
         _collectAwardObject.SetActive(false);
         _collectAwardObject.SetActive(false);
         _completeObject.SetActive(true);
      }
   }
}
