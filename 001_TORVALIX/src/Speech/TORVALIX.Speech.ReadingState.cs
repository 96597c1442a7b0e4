/*
 * Keeps the speech reader's settings and status in one shared instance: reading mode and unit,
 * language and voice, mute, accessibility, rate, volume and whether reading is active. Most
 * setters raise PropertyChanged only when the value really changes, and they use the name
 * constants for this. Mute and MasterVolume write through to a wave SoundDevice, which is created
 * on first use. The submenu handlers pause SpeechMgr's synthesizer while a menu is open and resume
 * it when the menu closes. GetRate combines a per-item rate with MasterRate and keeps the result
 * within -10 to 10.
 */
using System;
using System.ComponentModel;
using TORVALIX.Win32;
using System.Xml.Serialization;
using System.Windows;

namespace TORVALIX.Speech
{
    [Serializable]
    public class ReadingState : DependencyObject, INotifyPropertyChanged
    {
        // constants
        #region Constants
        public const string CURRENT_READING_MODE = "CurrentReadingMode";
        public const string CURRENT_READING_UNIT = "CurrentReadingUnit";
        public const string CURRENT_SPPECH_LANGUAGE = "CurrentSpeechLanguage";
        public const string CURRENT_SPEECH_VOICE = "CurrentSpeechVoice";
        public const string SYNC_READING_WITH_VIEW = "SyncReadingWithView";
        public const string MUTE = "Mute";
        public const string MASTER_RATE = "MasterRate";
        public const string READING = "Reading";
        #endregion

        //variables
        private ReadingMode _currentReadingMode;
        private ReadingUnit _currentReadingUnit;
        /// <summary>
        /// The shared instance that callers use, created when the type is initialized.
        /// </summary>
        public static ReadingState Instance = new ReadingState();
        SoundDevice _sd;
        bool _mute;
        bool _accessibility;
        int _masterRate;
        bool _Reading;

        //properties
        #region Properties
        public ReadingMode CurrentReadingMode
        {
            get { return _currentReadingMode; }
            set
            {
                // The old and new values are compared before the assignment, so listeners hear
                // only of real changes. The other notifying setters follow the same pattern,
                // except MasterVolume.
                bool changed = _currentReadingMode != value;
                _currentReadingMode = value;
                if (changed) NotifyPropertyChanged(CURRENT_READING_MODE);
            }
        }

        public ReadingUnit CurrentReadingUnit
        {
            get { return _currentReadingUnit; }
            set
            {
                bool changed = _currentReadingUnit != value;
                _currentReadingUnit = value;
                if (changed) NotifyPropertyChanged(CURRENT_READING_UNIT);
            }
        }

        private string _currentSpeechLanguage = "";
        public string CurrentSpeechLanguage
        {
            get { return _currentSpeechLanguage; }
            set
            {
                bool changed = _currentSpeechLanguage != value;
                _currentSpeechLanguage = value;
                if (changed) NotifyPropertyChanged(CURRENT_SPPECH_LANGUAGE);
            }
        }

        private string _currentSpeechVoice = "";
        public string CurrentSpeechVoice
        {
            get { return _currentSpeechVoice; }
            set
            {
                bool changed = _currentSpeechVoice != value;
                _currentSpeechVoice = value;
                if (changed) NotifyPropertyChanged(CURRENT_SPEECH_VOICE);
            }
        }

        /// <summary>
        /// Defaults to true. Unlike the other properties, it raises no change notification.
        /// </summary>
        private bool _syncReadingWithView = true;
        public bool SyncReadingWithView
        {
            get { return _syncReadingWithView; }
            set { _syncReadingWithView = value; }
        }

        public void SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Pauses only speech that is in progress. SubmenuClosed later resumes any paused
            // synthesizer, whoever paused it.
            if (SpeechMgr.SP.State == System.Speech.Synthesis.SynthesizerState.Speaking)
            {
                SpeechMgr.SP.Pause();
            }
        }

        public void SubmenuItemClosed(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled, so an item's closed event stops bubbling and does
            // not reach handlers further up that ignore handled events.
            e.Handled = true;
        }

        public void SubmenuClosed(object sender, RoutedEventArgs e)
        {
            if (SpeechMgr.SP.State == System.Speech.Synthesis.SynthesizerState.Paused)
            {
                SpeechMgr.SP.Resume();
            }
        }
        /// <summary>
        /// Created on first access, so no sound device is opened until Mute or MasterVolume needs
        /// one. It is left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        SoundDevice soundDevice
        {
            get
            {
                if (_sd == null) { _sd = new SoundDevice(DeviceTypes.Wave); }
                return _sd;
            }
        }

        public bool Mute
        {
            get { return _mute; }
            set
            {
                // The device is muted or unmuted on every assignment, even when the value does not
                // change. Only the notification depends on a change.
                if (value) soundDevice.Mute(); else soundDevice.UnMute();
                bool changed = _mute != value;
                _mute = value;
                if (changed) NotifyPropertyChanged(MUTE);
            }
        }

        public bool Accessibility
        {
            get { return _accessibility; }
            set
            {
                bool changed = _accessibility != value;
                _accessibility = value;
                if (changed) NotifyPropertyChanged("Accessibility");
            }
        }

        public int MasterRate
        {
            get { return _masterRate; }
            set
            {
                bool changed = _masterRate != value;
                _masterRate = value;
                if (changed) NotifyPropertyChanged(MASTER_RATE);
            }
        }

        /// <summary>
        /// A memberRate of -1 means no per-item rate and gives half of MasterRate, so a MasterRate
        /// of 8 gives 4. Any other value is added to MasterRate, so 5 + 8 = 13, which is clamped to
        /// 10. The result always lies between -10 and 10.
        /// </summary>
        public int GetRate(int memberRate)
        {
            //default to half our master rate
            if (memberRate == -1)
            {
                return Math.Max(-10, Math.Min(10, this.MasterRate / 2));
            }
            return Math.Max(-10, Math.Min(10, memberRate + this.MasterRate));
        }

        private ushort _masterVolume = 100;
        public int MasterVolume
        {
            // Reads the device instead of _masterVolume and converts back with integer division. A
            // device volume of 32750 gives 50.
            get { return soundDevice.Volume / 655; }
            set
            {
                // Scales a percentage of 0 to 100 to the ushort device range, so 100 gives 65500
                // and 50 gives 32750. The notification is raised on every set, whether or not the
                // value changed.
                _masterVolume = (ushort)(value * 655);
                soundDevice.Volume = _masterVolume;
                NotifyPropertyChanged("MasterVolume");
            }
        }

        /// <summary>
        /// Runtime status only, so it is kept out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public bool Reading
        {
            get { return _Reading; }
            set
            {
                bool changed = _Reading != value;
                _Reading = value;
                if (changed) NotifyPropertyChanged(READING);
            }
        }
        #endregion

        //Events
        #region Events
        /// <summary>
        ///  implement property change notification
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private void NotifyPropertyChanged(String info)
        {
            // The event is declared with an empty delegate, so it is not null unless every
            // handler, including that one, is removed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        //methods
        #region Methods
        public static void Initialize()
        { }
        #endregion
    }
}
