namespace TORVALIX
{
    using TORVALIX.Globalization;

    /// <summary>
    /// String forms of the localized string lookup, so that a key reads <c>"key".Lookup()</c>.
    /// </summary>
    public static class LocalizedStringExtensions
    {
        /// <summary>
        /// The localized string for the key (see <see cref="LocalizedStrings.Lookup(string)"/>).
        /// </summary>
        public static string Lookup(this string key)
        {
            return LocalizedStrings.Lookup(key);
        }

        /// <summary>
        /// The localized string for the key (see <see cref="LocalizationHelper.GetLocalizedStringResource"/>).
        /// </summary>
        public static string GetLocalizedStringResource(this string key)
        {
            return LocalizationHelper.GetLocalizedStringResource(key);
        }
    }
}
