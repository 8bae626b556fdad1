/*
 * Shows a reward announcement. On Start it fills the icon, arch, extra layer, header and coin text
 * from Reward, then triggers a Hide animation after CloseAfterTime seconds. When
 * OnHideAnimationEnd is called, it marks the reward as shown and destroys the announcer.
 */
using UnityEngine;
using UnityEngine.UI;

public class GotAchivementAnnouncer : MonoBehaviour
{

    public PlayerReward Reward;

    public Image Icon;
    public Image Arch;
    public Image AdditonalLayer;
    public Text HeaderText;
    public Text CoinsText;

    public float CloseAfterTime = 2;


    protected void UpdateRewardInfo()
    {
        // The extra layer starts hidden and is shown only when the chosen state has a sprite for
        // it.
        AdditonalLayer.gameObject.SetActive(false);

        // Reachable rewards use the active sprites and others the disabled ones; a missing sprite
        // leaves the image's current sprite unchanged.
        if (Reward.IsReachable())
        {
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
        }

        // The header is localized, then FormatText rewrites HeaderText from the header, and the
        // result is localized again.
        HeaderText.text = Reward.Header.Localized();
        Reward.FormatText(HeaderText, Reward.Header);
        HeaderText.text = HeaderText.text.Localized();

        CoinsText.text = "+" + Reward.FirstRewardCoins;
    }

    public virtual void Start()
    {
        Init();

        Invoke("ClosePopup", CloseAfterTime);
    }

    protected virtual void Init()
    {
        // Without a Reward nothing is filled in, but the popup still closes on schedule.
        if (Reward != null)
        {
            UpdateRewardInfo();
        }
    }

    public virtual void ClosePopup()
    {
        GetComponent<Animator>().SetTrigger("Hide");
    }

    public void OnRewardSound()
    {
        SoundManager.Instance.PlayEffect(SoundManager.Effects.AchivementSound);
    }

    public void OnHideAnimationEnd()
    {
        // With no Reward the object is still destroyed, just without marking anything shown.
        if (Reward != null)
            Reward.IsShowed = true;
        Destroy(gameObject);
    }
}
