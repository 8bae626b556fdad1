/*
 * Turns interactivity on or off for every InteractiveButton under an object, including inactive
 * ones. For each button it sets the Button component, stops Spine animation when disabling, and
 * enables or disables the animated-button component.
 */
using System.Linq;
using UnityEngine;
using Spine.Unity.UI;
using UnityEngine.UI;
using Spine.Unity;


public class UI : MonoBehaviour 
{
	public static void ToggleUI(GameObject obj, bool interactable)
	{
		// Passing true includes buttons on inactive children.
		var buttons = obj.GetComponentsInChildren<InteractiveButton>(true).ToList();
		var button = obj.GetComponent<InteractiveButton>();

		if (button != null) {
			buttons.Add (obj.GetComponent<InteractiveButton> ());
		}

		if (buttons.Count > 0) {
			for (int i = 0; i < buttons.Count; i++) {
				var currentButton = buttons [i];
				var uiButton = currentButton.GetComponent<Button>();

				if (uiButton != null) {
					uiButton.interactable = interactable;
				}


				var skeletonAnimation = currentButton.GetComponent<SkeletonAnimation> ();
				if (skeletonAnimation != null) {
					// Only when disabling, track 0 is cleared with a zero mix duration so the
					// button stops animating at once.
					if(!interactable && skeletonAnimation.AnimationState != null)
						skeletonAnimation.AnimationState.SetEmptyAnimation (0, 0);
				}

				var animatedButton = currentButton.GetComponent<DefaultAnimatedButton>(  );
				if (animatedButton != null) {
					animatedButton.enabled = interactable;
				}
			}
		}
		
	}
}
