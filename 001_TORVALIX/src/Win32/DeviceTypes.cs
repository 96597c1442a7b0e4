namespace TORVALIX.Win32
{
    /// <summary>
    /// The kinds of sound device whose level SoundDevice sets.
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>
        /// The wave output device that speech and book audio play through.
        /// </summary>
        Wave,
    }
}
