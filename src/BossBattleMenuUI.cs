/*
 * Draws boss battle progress as control point icons, a fill bar and the boss portrait. It enables
 * the boss battle button and the animator flag only when the bar is full. The controller calls
 * SetupBossControlPoints and DisplayCurrentBoss first, then DisplayOldProgress to set the bar
 * instantly. It may then call DisplayCurrentProgress, which animates the bar to the newer count in
 * a coroutine. Availability is checked again on enable, after the instant set and after the
 * animation ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BossBattleMenuUI : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private Animator _animator;
    [SerializeField] private Button _bossBattleButton;
    [SerializeField] private Image[] _controlPointsImages;
    [SerializeField] private Image _progressBarFillingImage;
    [SerializeField] private Image _bossImage;
    [SerializeField] private Sprite _completeControlPointSprite;
    [SerializeField] private Sprite _incompleteControlPointSprite;

    [Header("Options")]
    [SerializeField] private float _fillingTime;

    /// <summary>
    /// The Animator parameter id is hashed once instead of on every SetBool call.
    /// </summary>
    private readonly int _bossAnimationHash = Animator.StringToHash("isAvailable");

    private void OnEnable()
    {
        CheckPossibleToStartBossBattle();
    }

    public void OnBossBattleButtonClick()
    {
        Singleton<GameManager>.Instance.SelectedGameType = BattleTypeEnum.BossBattle;
        CharacterSelectionScreen.Show();
    }

    /// <summary>
    /// Shows one control point per game needed to summon the boss and hides the rest. For example,
    /// 3 needed shows images 0 to 2.
    /// </summary>
    public void SetupBossControlPoints(int winsCountForBoss)
    {
        for (int i = 0; i < _controlPointsImages.Length; i++)
        {
            _controlPointsImages[i].gameObject.SetActive(i < winsCountForBoss);
        }
    }

    public void DisplayCurrentBoss(BossData bossData)
    {
        _bossImage.sprite = bossData.BossIcon;
    }

    public void DisplayOldProgress(int winsCountForBoss, int currentWinsCount)
    {
        HighlightCompletedControlPoints(currentWinsCount);
        // 2 wins of 5 needed gives a fill of 0.4. The clamp holds the fill at 1 once wins exceed
        // the number needed.
        _progressBarFillingImage.fillAmount = Mathf.Clamp((float)currentWinsCount / winsCountForBoss, 0, 1);

        CheckPossibleToStartBossBattle();
    }

    public void DisplayCurrentProgress(int winsCountForBoss, int currentWinsCount)
    {
        HighlightCompletedControlPoints(currentWinsCount);
        StartCoroutine(FillProgressBar(winsCountForBoss, currentWinsCount));
    }

    private void HighlightCompletedControlPoints(int currentStage)
    {
        for (int i = 0; i < _controlPointsImages.Length; i++)
        {
            // The first currentStage points get the complete sprite. For example, 2 wins marks
            // images 0 and 1.
            _controlPointsImages[i].sprite = i < currentStage ? _completeControlPointSprite 
                                                              : _incompleteControlPointSprite;
        }
    }

    private IEnumerator FillProgressBar(int winsCountForBoss, int currentWinsCount)
    {
        var startTime = Time.realtimeSinceStartup;
        var fraction = 0f;
        var currentFillAmount = _progressBarFillingImage.fillAmount;
        var targetFillAmount = Mathf.Clamp((float)currentWinsCount / winsCountForBoss, 0, 1);

        // Each frame lerps from the last fill toward the target by a fraction that grows with
        // elapsed time, which eases the bar in. For example, going from 0.2 to 0.6, a fraction of
        // 0.5 gives 0.4. The loop ends once the fraction reaches 1 or the bar is full.
        while (currentFillAmount < 1 && fraction < 1)
        {
            // Real time is used, so the fill still advances when Time.timeScale is changed.
            fraction = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / _fillingTime);
            currentFillAmount = Mathf.Lerp(currentFillAmount, targetFillAmount, fraction);
            _progressBarFillingImage.fillAmount = currentFillAmount;

            yield return null;
        }

        CheckPossibleToStartBossBattle();
    }

    private void CheckPossibleToStartBossBattle()
    {
        // A full bar syncs the old win count to the current one. Later visits then show the full
        // state instantly instead of animating it again.
        var isAvailable = _progressBarFillingImage.fillAmount >= 1;
        
        if (isAvailable)
        {
            BossBattleStatisticsManager.OldWinsCountForBossBattle = BossBattleStatisticsManager.WinsCountForBossBattle;
        }

        _animator.SetBool(_bossAnimationHash, isAvailable);
        _bossBattleButton.interactable = isAvailable;
    }
}
