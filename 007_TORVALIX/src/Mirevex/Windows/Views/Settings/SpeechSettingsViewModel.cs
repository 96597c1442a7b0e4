/*
 * Backs the speech settings screen by reading and writing the shared ReadingState for language,
 * voice, rate, reading mode and reading unit. Display strings map to stored values through lookup
 * tables: localized labels to enum names for mode and unit, language codes to language names, and
 * voice ids to voice names. The voice list is built lazily for the current language and discarded
 * when the language changes. Construction picks a first voice when none is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class SpeechSettingsViewModel : TORVALIX.Windows.Views.ApplicationViewModel
    {
        /// <summary>
        /// Rate that the reset command restores; any other rate shows the reset option.
        /// </summary>
        private const int _defaultReadingRate = 1;
        /// <summary>
        /// Maps voice id to voice name for the current language. It is null until first read and
        /// again after a language change.
        /// </summary>
        private Dictionary<string,string> _availableVoices;
        public List<string> AvailableLanguages { get { return TORVALIX.Speech.SpeechMgr.LanguageNames.Values.ToList(); } }
        public List<string> AvailableVoices { get { if (_availableVoices == null) _availableVoices = GetInstalledVoicesForLanguage(TORVALIX.Speech.ReadingState.Instance.CurrentSpeechLanguage); return _availableVoices.Values.ToList(); } }
        public List<string> AvailableReadingModes { get { return _readingModes.Keys.ToList(); } }
        public List<string> AvailableReadingUnits { get { return _readingUnits.Keys.ToList(); } }

        public string CurrentReadingPlaybackMode
        {
            get
            {
                // Looks up the label for the current mode's name. Single throws unless exactly one
                // label maps to it, so the current mode must be Continuous.
                return (_readingModes.Where(kvp => kvp.Value == Enum.GetName(typeof(ReadingMode), TORVALIX.Speech.ReadingState.Instance.CurrentReadingMode))).Single().Key;
            }
            set
            {
                TORVALIX.Speech.ReadingState.Instance.CurrentReadingMode = (ReadingMode)Enum.Parse(typeof(ReadingMode), _readingModes[value]);
            }
        }

        public string CurrentReadingPlaybackUnits
        {
            get
            {
                // Does the same lookup for the unit, which must be Paragraph for a label to be
                // found.
                return (_readingUnits.Where(kvp => kvp.Value == Enum.GetName(typeof(ReadingUnit), TORVALIX.Speech.ReadingState.Instance.CurrentReadingUnit))).Single().Key;
            }
            set
            {
                TORVALIX.Speech.ReadingState.Instance.CurrentReadingUnit = (ReadingUnit)Enum.Parse(typeof(ReadingUnit), _readingUnits[value]);
            }
        }

        public int CurrentReadingRate
        {
            get
            {
                return TORVALIX.Speech.ReadingState.Instance.MasterRate;
            }
            set
            {
                // IsShowingRateReset depends on MasterRate, so it is raised together with the
                // rate.
                TORVALIX.Speech.ReadingState.Instance.MasterRate = value;
                NotifyPropertyChanged(() => CurrentReadingRate);
                NotifyPropertyChanged(() => IsShowingRateReset);
            }
        }

        public string CurrentSpeechLanguage
        {
            get
            {
                // LanguageNames maps a language code to a display name. The setter reverses that
                // lookup, and Single requires the chosen name to belong to exactly one code.
                return TORVALIX.Speech.SpeechMgr.LanguageNames[TORVALIX.Speech.ReadingState.Instance.CurrentSpeechLanguage];
            }
            set
            {
                string languageCode = TORVALIX.Speech.SpeechMgr.LanguageNames.Where(kvp => kvp.Value == value).Single().Key;
                TORVALIX.Speech.ReadingState.Instance.CurrentSpeechLanguage = languageCode;
                // Clearing the cache makes the next read of AvailableVoices rebuild the list for
                // the new language.
                _availableVoices = null;
                NotifyPropertyChanged(() => CurrentSpeechLanguage);
                NotifyPropertyChanged(() => AvailableVoices);
            }
        }

        public string CurrentSpeechVoice
        {
            get
            {
                return TORVALIX.Speech.ReadingState.Instance.CurrentSpeechVoice;
            }
            set
            {
                TORVALIX.Speech.ReadingState.Instance.CurrentSpeechVoice = value;
            }
        }

        public bool IsShowingRateReset
        {
            get 
            {
                return (TORVALIX.Speech.ReadingState.Instance.MasterRate != _defaultReadingRate); 
            }
        }

        public System.Windows.Input.ICommand ResetRateCommand
        {
            get { return new RelayCommand((param) => { CurrentReadingRate = _defaultReadingRate; }); }
        }

        /// <summary>
        /// Each table maps a localized label to an enum member name and holds one entry, added in
        /// the constructor.
        /// </summary>
        private Dictionary<string, string> _readingModes = new Dictionary<string, string>();
        private Dictionary<string, string> _readingUnits = new Dictionary<string, string>();

        public SpeechSettingsViewModel()
        {
            _readingModes.Add("settings_reading_mode_continuous".Lookup(), ReadingMode.Continuous.ToString());
            _readingUnits.Add("settings_reading_unit_paragraph".Lookup(), ReadingUnit.Paragraph.ToString());

            // When no voice is stored, the first installed voice name for the current language is
            // chosen, or null when no voice is enabled.
            if (String.IsNullOrEmpty(CurrentSpeechVoice))
            {
                if (AvailableVoices != null)
                {
                    CurrentSpeechVoice = AvailableVoices.ElementAtOrDefault(0);
                }
            }
        }

        /// <summary>
        /// Rejects a null or empty code with localized messages, then keeps only enabled voices
        /// keyed by id. A repeated id would make Add throw.
        /// </summary>
        private Dictionary<string, string> GetInstalledVoicesForLanguage(string languageCode)
        {
            string errMessage;
            if (languageCode == null )
            {
                errMessage = "knfbbridge_language_null".Lookup();
                throw new ArgumentNullException("languageCode", errMessage);
            }
            else if(languageCode == string.Empty)
            {
                errMessage = "knfbbridge_language_invalid".Lookup();
                throw new ArgumentException(errMessage, "languageCode");
            }            
            
            System.Collections.ObjectModel.Collection<System.Speech.Synthesis.InstalledVoice> voices = TORVALIX.Speech.SpeechMgr.Instance.GetInstalledVoicesForLanguage(languageCode);
            Dictionary<string, string> voiceList = new Dictionary<string, string>();
            foreach (System.Speech.Synthesis.InstalledVoice voice in
                voices.Where(voice => voice.Enabled == true))
            {
                voiceList.Add(voice.VoiceInfo.Id, voice.VoiceInfo.Name);
            }
            return voiceList;
        }
    }
}
