/// <summary>
/// Text lookup in the current language.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// The text for this key in the current language, or the key itself when there is none.
    /// </summary>
    public static string Localized(this string text)
    {
        return LanguageSettings.GetString(text);
    }
}
