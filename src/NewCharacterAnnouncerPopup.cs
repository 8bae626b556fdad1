/*
 * Announcer for a new character. Closing asks GameManager to try the next announcer before the
 * popup is destroyed.
 */
using UnityEngine;

public class NewCharacterAnnouncerPopup : AnnouncerPopup
{
    public override void OnCloseButtonClick()
    {
        Singleton<GameManager>.Instance.TryToShowAnnouncerPopup();
        base.OnCloseButtonClick();
    }

    /// <summary>
    /// Play selects a normal battle with a random priority character. It opens character selection
    /// 0.05 seconds later, then closes daily quests and destroys the popup.
    /// </summary>
    public override void OnPlayButtonClick()
    {
        Singleton<GameManager>.Instance.SelectedGameType = BattleTypeEnum.Battle;
        Singleton<GameManager>.Instance.SetCurrentCharacter(Singleton<GameManager>.Instance.Config.BattlePriorityCharactersConfig.GetCharacterForSelection());
        Invoke(nameof(DisplaySelectorScreen), 0.05f);
    }

    private void DisplaySelectorScreen()
    {
        CharacterSelectionScreen.Show();
        base.OnPlayButtonClick();
    }
}
