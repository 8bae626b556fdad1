/*
 * One-time tutorial panel. It destroys itself on Awake if a stored flag says it was already shown;
 * otherwise, on the first mouse press or touch, it sets that flag and destroys itself.
 */
using UnityEngine;
using Spine.Unity;

public class TutorialDuckPanel : MonoBehaviour
{

    public static bool IsDuckTutorialShowed
    {
        get
        {
            return CustomPlayerPrefs.GetBool("is_duck_tutorial_showed", false);
        }
        set
        {
            CustomPlayerPrefs.SetBool("is_duck_tutorial_showed", value);
        }
    }

    void Awake()
    {
        if (IsDuckTutorialShowed)
        {
            Destroy(gameObject);
        }
    }

    void CheckForTouches()
    {
        if (Input.GetMouseButton(0) || Input.touchCount > 0)
        {
            IsDuckTutorialShowed = true;
            Destroy(gameObject);
        }
    }

    void Update()
    {
        CheckForTouches();
    }
}
