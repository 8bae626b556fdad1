/// <summary>
/// Static flags for whether the character and new-mode announcers were shown, plus the last game
/// version recorded for announcers. Each value reads and writes its own CustomPlayerPrefs key on
/// every access.
/// </summary>
public class AnnouncerData
{
    public static bool IsCharacterAnnouncerShowed
    {
        get => CustomPlayerPrefs.GetBool("is_character_announcer_showed");
        set => CustomPlayerPrefs.SetBool("is_character_announcer_showed", value);
    }
    
    public static bool IsNewModeAnnouncerShowed
    {
        get => CustomPlayerPrefs.GetBool("is_new_mode_announcer_showed");
        set => CustomPlayerPrefs.SetBool("is_new_mode_announcer_showed", value);
    }

    public static string LastGameVersion
    {
        get => CustomPlayerPrefs.GetString("last_announcer_game_version");
        set => CustomPlayerPrefs.SetString("last_announcer_game_version", value);
    }

    /// <summary>
    /// Puts all three keys back to false, false and an empty string.
    /// </summary>
    public static void Reset()
    {
        IsCharacterAnnouncerShowed = false;
        IsNewModeAnnouncerShowed = false;
        LastGameVersion = string.Empty;
    }
}
