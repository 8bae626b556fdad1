/*
 * Shows one entry of the character selection list. Init stores the character, the selection screen
 * and the entry's page index, then sets the name and sprites. On each physics step the entry is
 * rescaled by how far the list's scroll position is from its own page.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class CharacterListItem : MonoBehaviour
{
    public GameObject Child;

    public CharacterData Character;
    public Color SelectedColor;
    public Color NormalColor;

    public Image Icon;
    public Image IconDisabled;
    public Image IconQuestion;
    public Image BG;
    public Image TextBG;

    public Text Name;
    
    public GameObject Origin;

    public int PageNumber;
    
    private CharacterSelectionScreen _selectionScreen;

    public void UpdateCharacter()
    {
        TextBG.gameObject.SetActive(Singleton<Player>.Instance.CurrentCharacter == Character);
        
        Icon.sprite = Character.OpenedPreviewIcon;
        // A missing preview sprite is drawn fully transparent instead of as a white box.
        Icon.color = Icon.sprite == null ? new Color(0,0,0,0) : Color.white;

        BG.sprite = Character.Opened ? Menu<CharacterSelectionScreen>.Instance.OpenedBG : Menu<CharacterSelectionScreen>.Instance.ClosedBG;
        TextBG.sprite = Character.Opened ? Menu<CharacterSelectionScreen>.Instance.OpenedTextBG : Menu<CharacterSelectionScreen>.Instance.ClosedTextBG;
    }

    public void SetAsCurrent()
    {
        _selectionScreen.SetCurrentCharacter(Character);
    }


    public void Init(CharacterData config, CharacterSelectionScreen selection_screen, int page)
    {
        _selectionScreen = selection_screen;

        PageNumber = page;
        this.Character = config;
        
        // An empty Title falls back to the raw Name, which is not localized.
        Name.text = config.Title == string.Empty ? config.Name : config.Title.Localized();

        UpdateCharacter();
    }

    private void FixedUpdate()
    {
        float scrollOffset = _selectionScreen.CharactersScroll.ScrollPosition;
        // Closeness is 1 on the entry's own page and 0 from one page away onward; e.g. page 2 with
        // scroll 2.4 gives 0.6, so the scale is 0.6 * 0.25 + 0.75 = 0.9.
        float currentDifference = 1 - Mathf.Clamp01(Mathf.Abs(PageNumber - scrollOffset));

        const float smallestScale = 0.75f;
        const float scaleDifference = 1 - smallestScale;

        float scale = currentDifference * scaleDifference + smallestScale;
        Origin.transform.localScale = new Vector3(scale, scale, scale);
    }
}
