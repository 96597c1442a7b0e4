namespace TORVALIX.Globalization
{
    /// <summary>
    /// Whether a culture is the default one for its language and whether settings offer it.
    /// </summary>
    public enum DefaultStatus
    {
        /// <summary>
        /// The default culture for its language.
        /// </summary>
        IsDefault,

        /// <summary>
        /// Offered in settings, but not the default for its language.
        /// </summary>
        IsNotDefault,

        /// <summary>
        /// Not offered in settings; it maps to another culture.
        /// </summary>
        IsNotAvailableInSettings,
    }
}
