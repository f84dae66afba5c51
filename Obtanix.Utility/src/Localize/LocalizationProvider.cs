namespace Obtanix.Localize
{
    /// <summary>Names the translations of a text: the index is the text, within its context when there is one.</summary>
    public static class LocalizationProvider
    {
        public static string GetLocalizationIndex(string context, string defaultText)
        {
            return string.IsNullOrEmpty(context) ? defaultText : context + "." + defaultText;
        }
    }
}
