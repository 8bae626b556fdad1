/*
 * Lets a tap on the menu character play its idle tap, only while it is idle, and restarts the
 * showcase timer.
 */
using UnityEngine;

public class CharacterButton : MonoBehaviour
{
    public CurrentCharacterShowcase Showcase;
    
    public void OnClick()
    {
        if ( Showcase.SpineController == null ) return;
        bool idle = Showcase.SpineController.IsIdle;
        
        if (idle)
        {
            Singleton<AnalyticsManager>.Instance.ButtonPressed("mainmenu_character");
            
            Showcase.ResetTimer();
            Showcase.SpineController.IdleTap();
        }
    }
}
