using System.Media;
using TORVALIX.Configuration;

namespace TORVALIX.Windows.Media
{
    /// <summary>
    /// Plays the interface sounds, only while the user's EnableSounds setting is on.
    /// </summary>
    public static class SoundHelper
    {
        /// <summary>
        /// The short sound of a navigation step.
        /// </summary>
        public static void PlayClick()
        {
            Play(SystemSounds.Beep);
        }

        /// <summary>
        /// The sound that tells a finished download or purchase.
        /// </summary>
        public static void PlayNotify()
        {
            Play(SystemSounds.Asterisk);
        }

        private static void Play(SystemSound sound)
        {
            UserSettings settings = UserSettings.Instance;
            if (settings != null && settings.EnableSounds)
            {
                sound.Play();
            }
        }
    }
}
