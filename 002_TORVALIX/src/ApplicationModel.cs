using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using TORVALIX.Configuration;
using TORVALIX.MEF;
using TORVALIX.Messaging;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Models;
using TORVALIX.Models.Primitives;
using TORVALIX.Navigation;
using TORVALIX.Net;
using TORVALIX.Windows;
using TORVALIX.Windows.Themes;

namespace TORVALIX
{
    /// <summary>
    /// The application's state shared by every view: the main navigation, the header's title and
    /// busy flag, the layout flags, the theme and the library. One instance, exported to MEF.
    /// </summary>
    [Export]
    public class ApplicationModel
    {
        #region Fields

        private static ApplicationModel _current;
        private string _title;
        private string _subtitle;
        private bool _isBusy;
        private bool _hideMainHeader;
        private bool _viewSizesToApplication;
        private Orientation _orientation = Orientation.Horizontal;
        private ThemeModel _theme;

        #endregion

        #region Events

        /// <summary>Raised when Title changes.</summary>
        public event EventHandler TitleChanged;

        /// <summary>Raised when Subtitle changes.</summary>
        public event EventHandler SubtitleChanged;

        /// <summary>Raised when IsBusy changes, with the old and the new value.</summary>
        public event System.Windows.RoutedPropertyChangedEventHandler<bool> IsBusyChanged;

        /// <summary>Raised when HideMainHeader changes.</summary>
        public event EventHandler HideMainHeaderChanged;

        /// <summary>Raised when ViewSizesToApplication changes.</summary>
        public event EventHandler ViewSizesToApplicationChanged;

        /// <summary>Raised when Orientation changes.</summary>
        public event EventHandler OrientationChanged;

        #endregion

        #region Constructors

        public ApplicationModel()
        {
            Navigation = new ApplicationNavigation();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The instance MEF exports, so that it is the one the views import as ApplicationModelRef.
        /// </summary>
        public static ApplicationModel Current
        {
            get
            {
                if (_current == null)
                {
                    _current = (ApplicationModel)MefBootstrapper.Resolve(typeof(ApplicationModel));
                }

                return _current;
            }
        }

        /// <summary>
        /// The main (top-level) navigation: library, store, reading, get started.
        /// </summary>
        public ApplicationNavigation Navigation { get; private set; }

        /// <summary>
        /// The header's title.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    Raise(TitleChanged);
                }
            }
        }

        /// <summary>
        /// The header's subtitle.
        /// </summary>
        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                if (_subtitle != value)
                {
                    _subtitle = value;
                    Raise(SubtitleChanged);
                }
            }
        }

        /// <summary>
        /// True while a view waits for the services.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    var handler = IsBusyChanged;
                    if (handler != null)
                    {
                        handler(this, new System.Windows.RoutedPropertyChangedEventArgs<bool>(!value, value));
                    }
                }
            }
        }

        /// <summary>
        /// True when the current view hides the main header.
        /// </summary>
        public bool HideMainHeader
        {
            get { return _hideMainHeader; }
            set
            {
                if (_hideMainHeader != value)
                {
                    _hideMainHeader = value;
                    Raise(HideMainHeaderChanged);
                }
            }
        }

        /// <summary>
        /// True when the current view takes the whole window (reading), false when the header keeps
        /// its own space.
        /// </summary>
        public bool ViewSizesToApplication
        {
            get { return _viewSizesToApplication; }
            set
            {
                if (_viewSizesToApplication != value)
                {
                    _viewSizesToApplication = value;
                    Raise(ViewSizesToApplicationChanged);
                }
            }
        }

        /// <summary>
        /// The main window's orientation: Vertical when it is taller than wide.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                    Raise(OrientationChanged);
                }
            }
        }

        /// <summary>
        /// The theme in use.
        /// </summary>
        public ThemeModel Theme
        {
            get { return _theme ?? (_theme = new ThemeModel()); }
        }

        /// <summary>
        /// The user's library.
        /// </summary>
        public ILibraryModel Library
        {
            get { return LibraryModel.Instance; }
        }

        /// <summary>
        /// True while the computer is connected to the internet.
        /// </summary>
        public bool IsOnline
        {
            get { return ConnectionHelper.IsConnected; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads the settings at start, in the order the settings code needs: the UI state first
        /// (the culture is written into it), then the user settings, whose saved credentials and
        /// display values the UI state takes over and whose speech values the reading state takes
        /// over, then the folders and the authentication model.
        /// </summary>
        public static void InitializeSettings()
        {
            UiState.Initialize();
            UserSettings.Initialize();

            UiState.Instance.Username = UserSettings.Instance.Username;
            UiState.Instance.Password = UserSettings.Instance.Password;
            UiState.Instance.LibraryId = UserSettings.Instance.LibraryId;
            UiState.Instance.MasterScale = UserSettings.Instance.MasterScale;
            UiState.Instance.MasterBrightness = UserSettings.Instance.MasterBrightness;
            Speech.ReadingState.Instance.CurrentSpeechLanguage = UserSettings.Instance.SpeechLanguage;
            Speech.ReadingState.Instance.CurrentSpeechVoice = UserSettings.Instance.SpeechVoice;
            Speech.ReadingState.Instance.MasterRate = UserSettings.Instance.MasterRate;
            Speech.ReadingState.Instance.CurrentReadingMode = UserSettings.Instance.ReadingMode;
            Speech.ReadingState.Instance.CurrentReadingUnit = UserSettings.Instance.ReadingUnit;

            Directories.Init();
            Data.LibraryHelper.LibraryDirectory = Directory.CreateDirectory(UserSettings.Instance.LibraryDirectory);
            Data.LibraryHelper.PublicLibraryDirectory = Directory.CreateDirectory(UserSettings.Instance.PublicLibraryDirectory);

            AuthenticationModel.Current = new AuthenticationModel();
        }

        /// <summary>
        /// Merges the theme's resources into the application and starts the navigation; runs
        /// before the main view loads.
        /// </summary>
        public void Initialize()
        {
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(Theme.CurrentTheme.Resources);
            Navigation.Initialize();
        }

        /// <summary>
        /// Runs at exit: writes the UI state (the password only when the user chose to remember it)
        /// and the reading state back into the user settings, saves them and tells the views that
        /// the application closes.
        /// </summary>
        public void Release()
        {
            if (UserSettings.Instance != null)
            {
                UserSettings.Instance.Username = UiState.Instance.Username;
                UserSettings.Instance.Password = UserSettings.Instance.RememberPassword ? UiState.Instance.Password : null;
                UserSettings.Instance.LibraryId = UiState.Instance.LibraryId;
                UserSettings.Instance.MasterScale = UiState.Instance.MasterScale;
                UserSettings.Instance.MasterBrightness = UiState.Instance.MasterBrightness;
                if (!String.IsNullOrEmpty(UiState.Instance.Culture))
                {
                    UserSettings.Instance.UICulture = UiState.Instance.Culture;
                }
                UserSettings.Instance.SpeechLanguage = Speech.ReadingState.Instance.CurrentSpeechLanguage;
                UserSettings.Instance.SpeechVoice = Speech.ReadingState.Instance.CurrentSpeechVoice;
                UserSettings.Instance.MasterRate = Speech.ReadingState.Instance.MasterRate;
                UserSettings.Instance.ReadingMode = Speech.ReadingState.Instance.CurrentReadingMode;
                UserSettings.Instance.ReadingUnit = Speech.ReadingState.Instance.CurrentReadingUnit;
                UserSettings.Instance.Save();
            }

            // The open book's position, colour scheme and font size are saved before the views close.
            ServiceLocator.Current.GetInstance<IEventAggregator>().Publish(new Data.Documents.Settings.SaveDocumentSettingsMessage());
            ServiceLocator.Current.GetInstance<IEventAggregator>().Publish(new ApplicationClosing());
            Navigation.Release();
        }

        #endregion

        #region Private methods

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Finds the theme: the first ApplicationTheme exported by a Midezo assembly. Theme
        /// assemblies are not referenced by the program, so the Midezo*.dll files beside it are
        /// loaded first (MefBootstrapper catalogs each Midezo assembly as it loads).
        /// </summary>
        public class ThemeModel
        {
            private ApplicationTheme _currentTheme;

            /// <summary>
            /// The theme in use.
            /// </summary>
            public ApplicationTheme CurrentTheme
            {
                get
                {
                    if (_currentTheme == null)
                    {
                        LoadThemeAssemblies();
                        _currentTheme = (ApplicationTheme)MefBootstrapper.Resolve(typeof(ApplicationTheme));
                    }

                    return _currentTheme;
                }
            }

            private static void LoadThemeAssemblies()
            {
                string folder = Path.GetDirectoryName(typeof(ApplicationModel).Assembly.Location);
                var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();

                foreach (string file in Directory.GetFiles(folder, "Midezo*.dll"))
                {
                    if (!loaded.Contains(Path.GetFileNameWithoutExtension(file)))
                    {
                        Assembly.LoadFrom(file);
                    }
                }
            }
        }

        #endregion
    }
}
