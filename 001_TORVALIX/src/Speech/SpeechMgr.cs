namespace TORVALIX.Speech
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Speech.Synthesis;

    /// <summary>
    /// The application's one speech synthesizer and the voices installed for it.
    /// </summary>
    public class SpeechMgr
    {
        private static SpeechMgr _instance;
        private static SpeechSynthesizer _sp;
        private static Dictionary<string, string> _languageNames;

        /// <summary>
        /// The shared manager.
        /// </summary>
        public static SpeechMgr Instance
        {
            get { return _instance ?? (_instance = new SpeechMgr()); }
        }

        /// <summary>
        /// The shared synthesizer that reads aloud.
        /// </summary>
        public static SpeechSynthesizer SP
        {
            get { return _sp ?? (_sp = new SpeechSynthesizer()); }
        }

        /// <summary>
        /// The languages of the installed voices: two-letter code to the language's name.
        /// </summary>
        public static Dictionary<string, string> LanguageNames
        {
            get
            {
                if (_languageNames == null)
                {
                    _languageNames = new Dictionary<string, string>();
                    foreach (InstalledVoice voice in SP.GetInstalledVoices())
                    {
                        CultureInfo culture = voice.VoiceInfo.Culture;
                        if (!_languageNames.ContainsKey(culture.TwoLetterISOLanguageName))
                        {
                            _languageNames.Add(culture.TwoLetterISOLanguageName, culture.Parent.DisplayName);
                        }
                    }
                }
                return _languageNames;
            }
        }

        /// <summary>
        /// The installed voices that speak the language (two-letter code).
        /// </summary>
        public Collection<InstalledVoice> GetInstalledVoicesForLanguage(string language)
        {
            return new Collection<InstalledVoice>(SP.GetInstalledVoices()
                .Where(voice => voice.VoiceInfo.Culture.TwoLetterISOLanguageName == language)
                .ToList());
        }

        /// <summary>
        /// The name of the first enabled voice for the language, or null when none is installed.
        /// </summary>
        public string GetDefaultVoice(string language)
        {
            return GetInstalledVoicesForLanguage(language)
                .Where(voice => voice.Enabled)
                .Select(voice => voice.VoiceInfo.Name)
                .FirstOrDefault();
        }
    }
}
