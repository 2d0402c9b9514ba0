namespace WUL.Localization
{
    /// <summary>
    /// Texts shown to the user. No language tables ship with the program, so every key
    /// reads as its default (English) text.
    /// </summary>
    public static class ML
    {
        public static string GetText(string key, string defaultText)
        {
            return defaultText;
        }
    }
}
