/*
 * Plays a sound when the attached button is clicked: the named effect when EffectName is set,
 * otherwise the EffectType effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundEffect : MonoBehaviour
{
    public SoundManager.Effects EffectType;
    public string EffectName = string.Empty;

    // Use this for initialization
    void Start ()
    {
        // Needs a Button on the same object.
        GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
    }

    void OnClick()
    {
        if(EffectName != string.Empty)
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectName);
        }
        else
        {
            Singleton<SoundManager>.Instance.PlayEffect(EffectType, 1f, 0f);
        }
    }
}
