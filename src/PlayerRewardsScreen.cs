/*
 * Builds the player rewards list once on Start when any rewards exist. It fills the header count,
 * creates one item per reward from a template, sizes the scroll area to fit them and forces a
 * layout rebuild. Back handles reached rewards and closes the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;



public class PlayerRewardsScreen : SimpleMenu<PlayerRewardsScreen>
{
    public Sprite ActiveBackground;
    public Sprite DisableBackground;

    public GameObject RewardTemplate;
    public GameObject RewardsContainer;
    public GameObject RewardsContextContainer;

    public Text AchivementsNumberText;

    public SliderLimitter Limitter;
    
    public float ItemHeight = 95.5f;

    public Color TextDisabledColor;

    protected GameObject Popup;

    //Header
    private void PrepareHeader()
    {
        // The label's own text is the format template, filled with the activated count and the
        // total; the result replaces the template.
        AchivementsNumberText.text = string.Format(AchivementsNumberText.text,
                                                    Singleton<GameManager>.Instance.PlayerRewards.ActivatedNumber(),
                                                    Singleton<GameManager>.Instance.PlayerRewards.List.Length);
    }

    // Scroll
    private void PrepareScroll()
    {

        Vector2 prev = Limitter.GetComponent<RectTransform>().sizeDelta;
        // Base height 89, plus 95.5 and any extra height per reward, plus 25: three rewards with
        // no extra give 89 + 286.5 + 25 = 400.5.
        float height = 89;

        Singleton<PlayerRewardManager>.Instance.PlayerRewardForeach((PlayerReward reward) =>
        {
            height += 95.5f + reward.AdditionalHeight;
        });

        Limitter.GetComponent<RectTransform>().sizeDelta = new Vector2(prev.x,height + 25);

        if (ApplicationPlatform.IsIpad())
        {
            // On iPad the container height is fixed at 655 and its width is kept.
            RewardsContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(RewardsContainer.GetComponent<RectTransform>().sizeDelta.x, 655);
        }

        // Rebuilds the layout now so the new items and sizes apply immediately.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.RewardsContextContainer.GetComponent<RectTransform>());
    }

    // Rewards
    private void PrepareRewardItems()
    {
        Singleton<PlayerRewardManager>.Instance.PlayerRewardForeach((PlayerReward reward) =>
        {
            GameObject rewardUI = Instantiate(RewardTemplate, Vector3.zero, Quaternion.identity, RewardsContextContainer.transform);

            PlayerRewardTemplate rewardTemplate = rewardUI.GetComponent<PlayerRewardTemplate>();

            if (rewardTemplate != null)
            {
                rewardTemplate.Reward = reward;
                rewardTemplate.UpdateRewardInfo();
            }
        });
    }

    // Popup

    private void ShowRewardPopup()
    {
    }
    
    
    // UI
    private void Start()
    {
        if (Singleton<GameManager>.Instance.PlayerRewards.List.Length > 0)
        {
            PrepareHeader();
            PrepareRewardItems();
            PrepareScroll();
            ShowRewardPopup();
        }
    }

    public override void OnBackPressed()
    {
        Singleton<PlayerRewardManager>.Instance.HandleReachedRewards();

        Menu<PlayerRewardsScreen>.Close();
    }
}
