/*
 * Row in the pre-game opponent list that shows the opponent's number, icon and localized name.
 * Show brings the row to full opacity and removes the grayscale from its border and avatar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;


public class TournamentPregameOpponentItem : MonoBehaviour {
    public UIGrayscaleEffect BorderEffect;
    public UIGrayscaleEffect AvatarEffect;
    public Text NumberText;
    public Image CharacterIcon;
    public Text PlayerName;
    public float OpacityInactive = 0.6f;
    private CanvasGroup _canvasGroup;

    public void Init(CharacterData character, bool active, int number)
    {
        NumberText.text = number.ToString();
        CharacterIcon.sprite = character.OpenedPreviewIcon;
        PlayerName.text = character.Title.Localized();
    }

    public void Show()
    {
        // Needs a CanvasGroup on the same object, which is looked up on each call.
        this.GetComponent<CanvasGroup>().alpha = 1;
        BorderEffect.SetGrayscale(0);
        AvatarEffect.SetGrayscale(0);
    }
}
