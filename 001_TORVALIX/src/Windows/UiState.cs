using System.ComponentModel;      // INotifyPropertyChanged
using System.Diagnostics;         // Debug
using System.Globalization;       // CultureInfo 
using System.IO;                  // StreamReader
using System.Windows;             // Application, WindowStartupLocation
using System.Xml.Serialization;   // XmlIgnore
using TORVALIX.Configuration;         // Platform
using System;
using System.Xml;

namespace TORVALIX.Windows {
    /// <summary>
    /// Notifying Model Singleton for Application UI state
    /// </summary>
    public class UiState : INotifyPropertyChanged {
        // Notifying Model Properties...

        // Notification Strings
        public const string ACCESSIBILITY_MODE = "AccessibilityMode";
        /// <summary>
        /// Bindings match these names against property names. A constant must equal its property's
        /// name for bound screens to refresh.
        /// </summary>
        public const string ANIMATION_LEVEL = "AnimationLevel";
        public const string CULTURE = "Culture";
        public const string MASTER_SCALE = "MasterScale";
        public const string MASTER_BRIGHTNESS = "MasterBrightness";
        public const string ORIENTATION = "Orientation";
        public const string PASSWORD = "Password";
        public const string INVERSE_SYSTEM_SCALE = "InverseSystemScale";
        public const string USER_NAME = "Username";
        public const string LIBRARY_ID = "LibraryId";
        public const string USEHAPTICFEEDBACK = "Usehapticfeedback";
        public const string USEPAGEFLIPPING = "UsePageFlipping";
        public const string APPINTERFACEDEVICE = "AppInterfaceDevice";
        public const string SHOULDSHOWSCROLLBARS = "ShouldShowScrollBars";

        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static UiState Instance;

        private AccessibilityMode accessibilityMode;

        /// <summary>
        /// Initializes the UiState singleton.
        /// </summary>
        public static void Initialize() {
            // Instance stays null until this runs. Calling it again replaces the instance, and
            // handlers attached to the previous instance stay on that one and see no later
            // changes.
            Instance = new UiState();
        }

         #region Properties
        /// <summary>
        /// We begin initializing certain properties as non-defaults
        /// so that they will save up to a settings file, if need be.
        /// </summary>
        private AnimationLevel _animationLevel = AnimationLevel.Medium;
        private string culture = "";
        private double _masterScale = 1.0;
        private double _masterBrightness = 120;
        [XmlAttribute]
        private AspectOrientation _orientation = AspectOrientation.Auto;
        private string _password = "";
        private double _inverseSystemScale = 1.0;
        private string _userName = "";
        private string _libraryId = "";
        [XmlAttribute]
        private bool _usehapticfeedback = Platform.Instance.SupportsHapticFeedback;
        [XmlAttribute]
        private bool _usePageFlipping = Platform.Instance.SupportsDualScreen ? false : true;
        /// <summary>
        /// The default device string is one of the two literals that IsUsingTouchInterface compares
        /// against.
        /// </summary>
        private string _AppInterfaceDevice = Platform.Instance.SupportsEnhancedTouch ? "touch" : "mouse";

        /// <summary>
        /// Accessibility mode property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        public AccessibilityMode AccessibilityMode {
            get { return accessibilityMode; }
            set {
                // This setter skips the store when the value is equal, while the others always
                // store. Either way, PropertyChanged fires only on a real change.
                if (accessibilityMode != value) {
                    accessibilityMode = value;
                    NotifyPropertyChanged(ACCESSIBILITY_MODE);
                }
            }
        }
        /// <summary>
        /// Animation level property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public AnimationLevel AnimationLevel {
            get { return _animationLevel; }
            set {
                // The change flag is taken before the store so the comparison sees the old value.
                // Setting the same level raises no event.
                bool change = _animationLevel != value;

                _animationLevel = value;
                if (change) { NotifyPropertyChanged(ANIMATION_LEVEL); }
            }
        }
        /// <summary>
        /// Language/culture property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public string Culture {
            get { return culture; }
            set {
                // String inequality here compares values, so assigning an equal string raises
                // nothing, while null and an empty string count as different.
                bool change = culture != value;

                culture = value;
                if (change) { NotifyPropertyChanged(CULTURE); }
            }
        }
        /// <summary>
        /// Master scale property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public double MasterScale {
            get { return _masterScale; }
            set {
                // Rounding to two decimals happens before the comparison, so inputs that differ
                // only past the second decimal (1.004 and 1.0049 both become 1.0) raise no
                // notification. For example, 1.234 is stored as 1.23.
                value = Math.Round(value, 2);            // we do not want the RibbonButton to resize continuously

                // The comparison is exact on the rounded value. A NaN input stays NaN after
                // rounding and never equals itself, so setting NaN notifies every time.
                bool change = _masterScale != value;
                _masterScale = value;
                if (change) { NotifyPropertyChanged(MASTER_SCALE); }
            }
        }
        /// <summary>
        /// Master brightness property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public double MasterBrightness {
            get { return _masterBrightness; }
            set {
                // Brightness is rounded the same way before comparing, so 120.456 is stored as
                // 120.46, and 120.001 against a stored 120 raises nothing.
                value = Math.Round(value, 2);            // we do not want the RibbonButton to resize continuously

                bool change = _masterBrightness != value;
                _masterBrightness = value;
                if (change) { NotifyPropertyChanged(MASTER_BRIGHTNESS); }
            }
        }
        /// <summary>
        /// Orientation property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        public AspectOrientation Orientation {
            get { return _orientation; }
            set {
                bool change = _orientation != value;

                _orientation = value;
                if (change) { NotifyPropertyChanged(ORIENTATION); }
            }
        }
        /// <summary>
        /// Password property.
        /// </summary>
        [XmlAttribute]
        public string Password {
            get { return _password; }
            set {
                bool change = _password != value;
                _password = value;
                if (change) { NotifyPropertyChanged(PASSWORD); }
            }
        }
        /// <summary>
        /// UI Inverse scaling property that scales visually-smaller displays up.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public double InverseSystemScale {
            get { return _inverseSystemScale; }
            set {
                bool change = _inverseSystemScale != value;

                _inverseSystemScale = value;
                if (change) { NotifyPropertyChanged(INVERSE_SYSTEM_SCALE); }
            }
        }
        /// <summary>
        /// Username property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public string Username {
            get { return _userName; }
            set {
                bool change = _userName != value;

                _userName = value;
                if (change) { NotifyPropertyChanged(USER_NAME); }
            }
        }
        /// <summary>
        /// Library ID property.
        /// </summary>
        /// <remarks>
        /// XAML content is bound to this property.
        /// </remarks>
        [XmlAttribute]
        public string LibraryId {
            get { return _libraryId; }
            set {
                bool change = _libraryId != value;

                _libraryId = value;
                if (change) { NotifyPropertyChanged(LIBRARY_ID); }
            }
        }
        /// <summary>
        /// Use Haptic Feedback property.
        /// </summary>
        public bool Usehapticfeedback {
            get { return _usehapticfeedback; }
            set {
                bool change = _usehapticfeedback != value;

                _usehapticfeedback = value;
                if (change) { NotifyPropertyChanged(USEHAPTICFEEDBACK); }
            }
        }
        /// <summary>
        /// Use PageFlipping flag.
        /// </summary>
        public bool UsePageFlipping {
            get { return _usePageFlipping; }
            set {
                bool change = _usePageFlipping != value;

                _usePageFlipping = value;
                if (change) { NotifyPropertyChanged(USEPAGEFLIPPING); }
            }
        }
        [XmlAttribute]
        public string AppInterfaceDevice {
            get { return _AppInterfaceDevice; }
            set {
                bool change = _AppInterfaceDevice != value;

                _AppInterfaceDevice = value;
                if (change) { NotifyPropertyChanged(APPINTERFACEDEVICE); }
            }
        }
        #endregion
        #region Event Category Helpers

        /// <summary>
        /// Returns true if the application interface device is touch
        /// </summary>
        /// <returns></returns>
        public bool IsUsingTouchInterface() {
            // This is an exact, case-sensitive match on the literal, so "Touch" returns false. A
            // null device value throws here because ToString is called on it.
            return this.AppInterfaceDevice.ToString() == "touch";
        }

        /// <summary>
        /// The getter has no setter and returns a constant, so no change is ever raised for it.
        /// </summary>
        public bool ShouldShowScrollBars {
            get {
                
                // for consistency in UI design for the scroll bars, we are now setting ShouldShowScrollBars to always be true.
                // this was causing a bug when returning scrollviewer in addpanel, causing one click to not register since
                // the event was supposedly only on the second click.
                return true;
            }
        }

        #endregion
        #region Notifying Model

        /// <summary>
        /// Event handler firing when a property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes the PropertyChanged event if it has any registered listener
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName) {
            // With no handlers attached the event is null, so the check avoids raising it when
            // nothing listens.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
