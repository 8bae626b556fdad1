/*
 * Renders one PlayerReward into a list cell. It picks active or disabled sprites, background and
 * colors by reachability, shows a counter and a progress bar when the reward asks for them, then
 * fills in and localizes the header and description. Backgrounds and text colors come from the
 * PlayerRewardsScreen menu, and text widths come from GameManager.PlayerRewards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PlayerRewardTemplate : MonoBehaviour
{
	public PlayerReward Reward;

	public Image Icon;
	public Image Arch;
	public Image ProgressImage;
	public Image Shine;
	public Image BG;
	public Image AdditonalLayer;
	public GameObject CounterContainer;
	public Text CounterText;
	public Text HeaderText;
	public Text DescriptionText;	

	public void UpdateRewardInfo()
	{
		ProgressImage.gameObject.SetActive(false);
		AdditonalLayer.gameObject.SetActive(false);

		string Description = Reward.Description;		
		if (Reward.IsReachable())
		{			
			// A sprite changes only when the reward supplies one; otherwise the prefab's sprite
			// stays.
			if (Reward.Icon)
			{
				Icon.sprite = Reward.Icon;
			}
			if (Reward.ActiveArch)
			{
				Arch.sprite = Reward.ActiveArch;
			}

			if (Reward.AdditionalLayer != null)
			{
				AdditonalLayer.gameObject.SetActive(true);
				AdditonalLayer.sprite = Reward.AdditionalLayer;
			}

			if (Reward.RewardedDescription.Length > 0)
			{
				Description = Reward.RewardedDescription;
			}

			ProgressImage.gameObject.SetActive(false);

			Shine.gameObject.SetActive(true);
			BG.sprite = Menu<PlayerRewardsScreen>.Instance.ActiveBackground;
		}
		else
		{
			if (Reward.DisableIcon)
			{
				Icon.sprite = Reward.DisableIcon;
			}
			if (Reward.DisableArch)
			{
				Arch.sprite = Reward.DisableArch;
			}
			if (Reward.DisableAdditionalLayer != null)
			{
				AdditonalLayer.sprite = Reward.DisableAdditionalLayer;
				AdditonalLayer.gameObject.SetActive(true);
			}

			Shine.gameObject.SetActive(false);
			// Hiding the counter here means the counter check below can pass only for reached
			// rewards.
			CounterContainer.SetActive(false);
			BG.sprite = Menu<PlayerRewardsScreen>.Instance.DisableBackground;

			HeaderText.color = Menu<PlayerRewardsScreen>.Instance.TextDisabledColor;
            HeaderText.GetComponent<Shadow>().enabled = false;
            DescriptionText.color = Menu<PlayerRewardsScreen>.Instance.TextDisabledColor;
		}

		// The counter takes width from the text, so the header and description use the narrower
		// width only while the counter shows.
		if (Reward.IsSnowNumber && CounterContainer.active)
		{
			CounterText.text = Reward.Number().ToString();
			HeaderText.rectTransform.sizeDelta = new Vector2(Singleton<GameManager>.Instance.PlayerRewards.TextWidthWithCounter, HeaderText.rectTransform.sizeDelta.y);
			DescriptionText.rectTransform.sizeDelta = new Vector2(Singleton<GameManager>.Instance.PlayerRewards.TextWidthWithCounter, DescriptionText.rectTransform.sizeDelta.y);
		}
		else
		{
			HeaderText.rectTransform.sizeDelta = new Vector2(Singleton<GameManager>.Instance.PlayerRewards.TextWidthWithoutCounter, HeaderText.rectTransform.sizeDelta.y);
			DescriptionText.rectTransform.sizeDelta = new Vector2(Singleton<GameManager>.Instance.PlayerRewards.TextWidthWithoutCounter, DescriptionText.rectTransform.sizeDelta.y);
			CounterContainer.SetActive(false);
		}

        // Both texts start from the localized raw Header and Description. The chosen Description,
        // including RewardedDescription, reaches the text only through a FormatText override that
        // writes its Replacer argument.
        HeaderText.text = Reward.Header.Localized();
        DescriptionText.text = Reward.Description.Localized();

        if (Reward.ProgressLine)
        {
            ProgressImage.sprite = Reward.ProgressLine;
        }

		// Progress here; a reached reward shows no progress bar.
		if (Reward.IsProgress)
		{
			ProgressImage.gameObject.SetActive(!Reward.IsReachable());
			// A count of 3 against a target of 5 fills the bar to 0.6.
			ProgressImage.fillAmount = Reward.Progress();
		}
		else
		{
			ProgressImage.gameObject.SetActive(false);
		}
		
		Reward.FormatText(HeaderText, Reward.Header);
		Reward.FormatText(DescriptionText, Description);
        
        // Localized again after substitution, so text built by FormatText from an unlocalized
        // Replacer is also translated.
        HeaderText.text = HeaderText.text.Localized();
        DescriptionText.text = DescriptionText.text.Localized();

		// Adds to the current height, so each call grows the cell by AdditionalHeight again.
		if (Reward.AdditionalHeight != 0f)
		{
			GetComponent<RectTransform>().sizeDelta = new Vector2(
				GetComponent<RectTransform>().sizeDelta.x,
				GetComponent<RectTransform>().sizeDelta.y + Reward.AdditionalHeight
			);
		}
	}
}
