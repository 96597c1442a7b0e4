/*
 * Keeps the application's per-user settings in one static UserSettings object and persists them as
 * an XML file under the user's application-data folder. Initialize must run before anything reads
 * Instance. It builds the Defaults object, reads the file once to choose and apply the UI culture,
 * then calls Load, whose typed read helpers fall back to a default whenever an element is missing,
 * repeated or unparsable. Save writes each persisted value back as its own element and passes
 * credential-like strings through encryptPassword; Load reverses that with decryptPassword. A few
 * properties raise PropertyChanged through UpdateProperty so bound views can react to them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

using TORVALIX.Data.Documents;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Globalization;
using TORVALIX.Security.Cryptography;
using TORVALIX.Diagnostics;
using TORVALIX.Speech;

namespace TORVALIX.Configuration
{
    /// <summary>
    /// Derives from ApplicationUser and overrides its Username, Password and LibraryId with plain
    /// auto-properties, so those values are kept here and saved with the rest; change notification
    /// comes only from the setters that go through UpdateProperty.
    /// </summary>
    public class UserSettings : TORVALIX.Models.ApplicationUser, INotifyPropertyChanged
    {
        /// <summary>
        /// Cache for WorkingDirectory; null until the first read.
        /// </summary>
        private static string workingDirectory;
        public static string WorkingDirectory
        {
            get
            {
                // Built once. The first read computes the path and creates the folder, and later
                // reads return the cached string without touching the disk, so a folder deleted
                // afterwards is not recreated here.
                if (workingDirectory == null)
                {
                    string sharedFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Use the CustomPathName that the Platform Class defines..
                    string initialStorePath = Platform.Instance.CustomPathName;
                    // For example, an application-data folder of <AppData> and a CustomPathName of
                    // <Name> give <AppData>\<Name>.
                    workingDirectory = Path.Combine(sharedFilesPath, initialStorePath);
                    if (!Directory.Exists(workingDirectory))
                    {
                        Directory.CreateDirectory(workingDirectory);
                    }
                }

                return workingDirectory;
            }
        }

        /// <summary>
        /// Recomputed on every read but stable, because it depends only on the cached
        /// WorkingDirectory; Initialize reads the file from here and the parameterless Save writes
        /// it here.
        /// </summary>
        public static string SettingsPath
        {
            get
            {
                string rootPath = WorkingDirectory;
                string settingsPath = Path.Combine(rootPath, "Settings.xml");
                return settingsPath;

            }
        }

        #region values
        /// <summary>
        /// Each of these strings is passed through encryptPassword on save and decryptPassword on
        /// load; the first three are stored under the element names Goodreads1, Goodreads2 and
        /// Goodreads3.
        /// </summary>
        public string GoodReadsAccessToken { get; set; }
        public string GoodReadsAccessSecret { get; set; }
        public string GoodReadsConsumerKey { get; set; }
        public string GoodReadsUserId { get; set; }
        public string TwitterAccessToken { get; set; }
        public string TwitterTokenSecret { get; set; }
        public string FacebookAccessToken { get; set; }
        public string FacebookUsername { get; set; }

        public bool HasReadingTourRunForFixed { get; set; }
        public bool HasReadingTourRunForFlow { get; set; }

		/// <summary>
		/// Password is encrypted on save, while Username and LibraryId are written as plain text.
		/// </summary>
		public override string Username { get; set; }
        public override string Password { get; set; }
        public bool RememberPassword { get; set; }
        public bool RememberCard { get; set; }
        public override string LibraryId { get; set; }
        public bool LibraryPinRequired { get; set; }

        public WindowState WindowState { get; set; }
        /// <summary>
        /// Saved as four child elements X, Y, Width and Height rather than as one string, and read
        /// back by readRect.
        /// </summary>
        public Rect WindowPosition { get; set; }

        public double MasterScale { get; set; }
        public double MasterBrightness { get; set; }
        public double BckgColorBrightness { get; set; }

        /// <summary>
        /// Written by Save, but taken from the file only during Initialize, where it first goes
        /// through GetBestMatchUICulture; Load stores the matched name, so the next Save writes
        /// that matched value.
        /// </summary>
        public string UICulture { get; set; }
        public int AVStreamPort { get; set; }

        // Tested comparing the selected currency to what the store return (the ActualCurrency is the store returns currency)
        [XmlIgnore]
        public String ActualCurrency { get; set; }
        /// <summary>
        /// Load defaults these three to empty strings rather than to Defaults, and a non-empty
        /// ToBeCurrentCurrency replaces StoreCurrency at the end of Load.
        /// </summary>
        public string StoreCurrency { get; set; }
        public string BillingCurrency { get; set; }
        public string ToBeCurrentCurrency { get; set; }
        public Boolean ShowCurrency { get; set; }

        /// <summary>
        /// Backing field; the setter raises PropertyChanged only when the value really changes.
        /// </summary>
        private bool _enableAccessibleMode;
        public bool EnableAccessibleMode { get { return _enableAccessibleMode; } set { UpdateProperty("EnableAccessibleMode", ref _enableAccessibleMode, value); } }
        public bool SetAccessibilityModeOnce { get; set; }        
        public bool EnableAnimation { get; set; }
        public bool EnableSounds { get;  set; } 
        public bool SoftwareRendering { get; set; } 
        public bool PerspectiveViewEnabled { get; set; }
        public String CustomProxy { get; set; }
        /// <summary>
        /// Saved and read like the others, but Initialize then overwrites it with
        /// Platform.Instance.CurrentTheme, so the stored number never survives a restart.
        /// </summary>
        public Int32 CurrentTheme { get; set; } // Windows ThemeType Enum 

        public string LibraryDirectory { get; set; }
        public string PublicLibraryDirectory { get; set; }
        
        public ReadingMode  ReadingMode { get; set; }
        public ReadingUnit ReadingUnit { get; set; }
        private LibraryLayout _libraryLayout;
        public LibraryLayout LibraryLayout { get { return _libraryLayout; } set { UpdateProperty("LibraryLayout", ref _libraryLayout, value); } }
        private LibrarySort _librarySorting;
        public LibrarySort LibrarySorting { get { return _librarySorting; } set { UpdateProperty("LibrarySorting", ref _librarySorting, value); } }
        /// <summary>
        /// Public field backing LibraryScaling; assigning it directly skips the change
        /// notification.
        /// </summary>
        public double _libraryScaling;
        public double LibraryScaling { get { return _libraryScaling; } set { UpdateProperty("LibraryScaling", ref _libraryScaling, value); } }
        
        
        public int MasterRate { get; set; }
        public double SmartZoom { get; set; }
        public string SpeechLanguage { get; set; }
        public string SpeechVoice { get; set; }
        public Color HighlightFillColor { get; set; }
        public Color HighlightTextColor { get; set; }

        public Color AppBackgroundColor { get; set; }

        /// <summary>
        /// Not read by a typed helper: OnlineResources.Load receives the whole root, and Save
        /// embeds the element that OnlineResources.Save returns.
        /// </summary>
        public OnlineResources OnlineResources { get; set; }
        public string DefaultOnlineReference { get; set; }
        public bool EULAAccepted { get; set; }
        public bool HideBooksNotOnThisComputer { get; set; }
        public bool UseHapticFeedback { get; set; }
        public bool UsePageFlipping { get; set; }

        public bool EnableParentalControl { get; set; }
        /// <summary>
        /// The PIN, its question and its answer go through encryptPassword when saved;
        /// ParentalPinVerified is kept only in memory and never written.
        /// </summary>
        public string ParentalControlPin { get; set; }
        public string ParentalControlPinQuestion { get; set; }
        public string ParentalControlPinAnswer { get; set; }
        public bool FilterAdultContent { get; set; }
        [XmlIgnore]
        public bool ParentalPinVerified { get; set; }
        public string AppInterfaceDevice { get; set; }
        /// <summary>
        /// Stored under the element name DefaultReadingViewType, which Save and Load both use, so
        /// the value round-trips despite the different name.
        /// </summary>
        public PageLayout DefaultPageLayout { get; set; }

        /// <summary>
        /// CreateDefaults never sets this, so its fallback is the enum's zero value.
        /// </summary>
        public PageTransition DefaultPageTransitionType { get; set; }

        //Download
        public bool AutoDownload;


        public SortType HighlightsSortPreference { get; set; }
        public SortType NotesSortPreference { get; set; }
        public SortType FavoritesSortPreference { get; set; }

        public int HttpRequestTimeout { get; set; }

        public bool ForceStoreCrash { get; set; }

        #endregion //values

        /// <summary>
        /// Stays null until Initialize runs, and is replaced, not updated, when Initialize runs
        /// again.
        /// </summary>
        public static UserSettings Instance = null;
        /// <summary>
        /// Fallback values for every read helper in Load; CreateDefaults must fill it before Load
        /// is called.
        /// </summary>
        private static UserSettings Defaults = null;

        /// <summary>
        /// The two separate try blocks keep a culture problem from losing the user's other
        /// settings: a failure while reading the file only resets the culture to en-US, and Load
        /// still runs with whatever root was obtained.
        /// </summary>
        public static void Initialize()
        {
            // Must come first, because Load and the culture fallback below both read Defaults.
            CreateDefaults();

            // Preload cached string resources files
            string uiCulture = UserSettings.Defaults.UICulture;
            // Stays null when the file is absent or fails to parse; Load then receives null, each
            // read helper's root.Elements call throws inside its own try, and every value falls
            // back to its default.
            XElement root = null;

            try
            {
                // if file was found and loaded, get user's preference.
                if (File.Exists(SettingsPath))
                {
                    // The text is read and parsed once, and the same root is later handed to Load,
                    // so the file is not opened twice.
                    string settingXml = File.ReadAllText(SettingsPath);
                    XDocument document = XDocument.Load(new StringReader(settingXml));
                    root = document.Root;

                    // Try to get the user's uicultuer preference or set the uiCulture to the Default
                    XElement uiCultureElement = root.Element("UICulture");
                    // An empty UICulture element, which is what Save writes for a null culture,
                    // keeps the Defaults culture, the thread's UI culture at startup.
                    if (uiCultureElement != null && !uiCultureElement.IsEmpty)
                        uiCulture = uiCultureElement.Value;
                }

                // Both string tables are switched to the matched culture before any settings are
                // loaded.
                uiCulture = LocalizationHelper.GetBestMatchUICulture(uiCulture);
                LocalizedStrings.UICulture = uiCulture;
                TORVALIX.Globalization.LocalizedStoreStrings.UICulture = uiCulture;
            }
            catch (Exception e)
            {
                // If ANY exception occurs, default to fallback.
                // The culture is applied below, once Instance exists.
                uiCulture = "en-US";
                LocalizedStrings.UICulture = uiCulture;
                TORVALIX.Globalization.LocalizedStoreStrings.UICulture = uiCulture;
                LogHelper.WriteToLog(e);
            }

            try
            {
                // Call Load to load user's settings.  Load() will default values
                // if there's an exception otherwise, it will read in appropriate
                // elements and gracefully handle invalid values by defaulting them.
                Instance = UserSettings.Load(root, uiCulture);
                // Reached only when Load succeeds; if Load throws, the string tables keep the
                // culture set above but this call is skipped.
                LocalizationHelper.SetCurrentUiCulture(uiCulture);

            }
            catch (Exception e)
            {
                // Instance becomes the very same object as Defaults, so later changes made through
                // Instance also change Defaults; OnlineResources is filled here because
                // CreateDefaults leaves it null.
                Instance = UserSettings.Defaults;
                Instance.OnlineResources = OnlineResources.Defaults();
                LogHelper.WriteToLog(e);
            }

            // Runs on both paths and replaces any saved theme with the platform's current theme.
            Instance.CurrentTheme = Platform.Instance.CurrentTheme;
        }

        /// <summary>
        /// Builds the fallback object from the platform, the current thread culture and fixed
        /// constants. It reads Platform.Instance, SpeechMgr.Instance and
        /// PerformanceProfile.Instance, so those must be ready before Initialize is called.
        /// </summary>
        private static void CreateDefaults()
        {
            // SpeechLanguage takes the first two characters of the UI culture name, so en-US gives
            // en, and SpeechVoice asks SpeechMgr for that language's default voice.
            // PublicLibraryDirectory uses the Public environment folder when the OS major version
            // is 6 or more, and otherwise a PublicDocuments folder beside the running executable.
            // UsePageFlipping is true only when the platform has no dual screen and the
            // performance profile enables page flipping. #FFFFFFFF is opaque white in ARGB
            // notation.
            Defaults = new UserSettings
            {
                UICulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name,
                StoreCurrency = "",
                ShowCurrency = true,
                GoodReadsAccessToken = string.Empty,
                GoodReadsAccessSecret = string.Empty,
                GoodReadsConsumerKey = string.Empty,
                GoodReadsUserId = string.Empty,
                TwitterAccessToken = string.Empty,
                TwitterTokenSecret = string.Empty,
                FacebookAccessToken = string.Empty,
                FacebookUsername = string.Empty,
                HasReadingTourRunForFixed = false,
                HasReadingTourRunForFlow = false,
                
                Username = null,
                Password = null,
                LibraryId = null,
                LibraryPinRequired = true,
                RememberPassword = true,
                HideBooksNotOnThisComputer = false,
                RememberCard = true,
                MasterScale = 1.0d,
                EnableAccessibleMode = false,
                SetAccessibilityModeOnce = false,
                EnableAnimation = Platform.Instance.DefaultEnableAnimation,
                SoftwareRendering = Platform.Instance.SoftwareRendering,
                PerspectiveViewEnabled = Platform.Instance.PerspectiveViewEnabled,
                EULAAccepted = false,
                EnableSounds = true,
                CustomProxy = null,
                CurrentTheme = Platform.Instance.CurrentTheme,
                LibraryDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Platform.Instance.CustomPathName),
                PublicLibraryDirectory = Environment.OSVersion.Version.Major >= 6 ?
                    Path.Combine(Environment.GetEnvironmentVariable("Public"), Platform.Instance.CustomPathName) : Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "PublicDocuments"),
                ReadingMode = ReadingMode.Continuous,
                ReadingUnit = ReadingUnit.Paragraph,
                LibrarySorting = LibrarySort.Author,
                LibraryScaling = 1.0d,
                LibraryLayout = LibraryLayout.Thumbnail,
                SmartZoom = 2.0d,
                SpeechLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Substring(0, 2),
                SpeechVoice = SpeechMgr.Instance.GetDefaultVoice(System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Substring(0, 2)),
                MasterRate = -2,
                MasterBrightness = 120.0d,
                BckgColorBrightness = 1.0d,
                HighlightFillColor = (Color)ColorConverter.ConvertFromString(Platform.Instance.DefaultHighlightFillColor),
                HighlightTextColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF"),
                AppBackgroundColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF"),
                WindowState = WindowState.Maximized,
                WindowPosition = new Rect(100.0d, 100.0d, 1024.0d, 768.0d),
                OnlineResources = null,
                DefaultOnlineReference = "",       
                UseHapticFeedback = Platform.Instance.SupportsHapticFeedback,
                UsePageFlipping = !Platform.Instance.SupportsDualScreen && PerformanceProfile.Instance.EnablePageFlip,
                EnableParentalControl = false,
                ParentalControlPin = "0000",
                ParentalControlPinQuestion = "",
                ParentalControlPinAnswer = "",
                FilterAdultContent=false,
                DefaultPageLayout = Platform.Instance.DefaultPageLayout,
                AppInterfaceDevice = "touch",
                AutoDownload = false,
                HighlightsSortPreference = SortType.Date,
                NotesSortPreference = SortType.Date,
                FavoritesSortPreference = SortType.Date,
                HttpRequestTimeout = 30*1000,
                AVStreamPort = 5050,
                ForceStoreCrash = false
            };
        }

        /// <summary>
        /// Builds a fresh object with one read helper per property. Each helper returns its given
        /// default when the element is missing, appears more than once or fails to parse, so one
        /// bad value affects only its own property. Notifying setters raise nothing here because
        /// the new object has no subscribers yet.
        /// </summary>
        static UserSettings Load(XElement root, String uiCulture)
        {
            // Values that pass through decryptPassword come back as null, not as an empty string,
            // when their element is missing or empty, because the empty default is turned into
            // null there.
            UserSettings settings = new UserSettings
            {
                UICulture = uiCulture,
                StoreCurrency = readString(root, "StoreCurrency", ""),
                BillingCurrency = readString(root, "BillingCurrency",""),
                ToBeCurrentCurrency = readString(root, "ToBeCurrentCurrency",""),
                ShowCurrency = readBoolean(root, "ShowCurrency", Defaults.ShowCurrency),
                GoodReadsAccessToken = decryptPassword(readString(root, "Goodreads1", Defaults.GoodReadsAccessToken)),
                GoodReadsAccessSecret = decryptPassword(readString(root, "Goodreads2", Defaults.GoodReadsAccessSecret)),
                GoodReadsConsumerKey = decryptPassword(readString(root, "Goodreads3", Defaults.GoodReadsConsumerKey)),
                GoodReadsUserId = decryptPassword(readString(root, "GoodreadsUserId", Defaults.GoodReadsUserId)),
                TwitterAccessToken = decryptPassword(readString(root, "TwitterAccessToken", Defaults.TwitterAccessToken)),
                TwitterTokenSecret = decryptPassword(readString(root, "TwitterTokenSecret", Defaults.TwitterTokenSecret)),
                FacebookAccessToken = decryptPassword(readString(root, "FacebookAccessToken", Defaults.FacebookAccessToken)),
                FacebookUsername = decryptPassword(readString(root, "FacebookUsername", Defaults.FacebookUsername)),
                HasReadingTourRunForFixed = readBoolean(root, "HasReadingTourRunForFixed", Defaults.HasReadingTourRunForFixed),
                HasReadingTourRunForFlow = readBoolean(root, "HasReadingTourRunForFlow", Defaults.HasReadingTourRunForFlow),
                
                Username = readString(root, "Username", Defaults.Username),
                Password = decryptPassword(readString(root, "Password", Defaults.Password)),
                LibraryId = readString(root, "LibraryId", Defaults.LibraryId),
                LibraryPinRequired = readBoolean(root, "LibraryPinRequired", Defaults.LibraryPinRequired),
                RememberPassword = readBoolean(root, "RememberPassword", Defaults.RememberPassword),
                RememberCard = readBoolean(root, "RememberCard", Defaults.RememberCard),
                MasterScale = readDouble(root, "MasterScale", Defaults.MasterScale),
                SmartZoom = readDouble(root, "SmartZoom", Defaults.SmartZoom),
                MasterBrightness = readDouble(root, "MasterBrightness", Defaults.MasterBrightness),
                BckgColorBrightness = readDouble(root, "BckgColorBrightness", Defaults.BckgColorBrightness),
                EnableAccessibleMode = readBoolean(root, "EnableAccessibleMode", Defaults.EnableAccessibleMode),
                SetAccessibilityModeOnce = readBoolean(root, "SetAccessibilityModeOnce", Defaults.SetAccessibilityModeOnce),
                EnableAnimation = readBoolean(root, "EnableAnimation", Defaults.EnableAnimation),
                SoftwareRendering = readBoolean(root, "SoftwareRendering", Defaults.SoftwareRendering),
                PerspectiveViewEnabled = readBoolean(root, "PerspectiveViewEnabled", Defaults.PerspectiveViewEnabled),
                EULAAccepted = readBoolean(root, "EULAAccepted", Defaults.EULAAccepted),
                EnableSounds = readBoolean(root, "EnableSounds", Defaults.EnableSounds),
                CustomProxy = readString(root, "CustomProxy", Defaults.CustomProxy),
                CurrentTheme = readInt(root, "CurrentTheme", Defaults.CurrentTheme),
                LibraryDirectory = readString(root, "LibraryDirectory", Defaults.LibraryDirectory),
                PublicLibraryDirectory = readString(root, "PublicLibraryDirectory", Defaults.PublicLibraryDirectory), 
                ReadingMode = readEnum<ReadingMode>(root, "ReadingMode", Defaults.ReadingMode),
                ReadingUnit = readEnum<ReadingUnit>(root, "ReadingUnit", Defaults.ReadingUnit),
                MasterRate = readInt(root, "MasterRate", Defaults.MasterRate),
                SpeechLanguage = readString(root, "SpeechLanguage", Defaults.SpeechLanguage),
                SpeechVoice = readString(root, "SpeechVoice", Defaults.SpeechVoice),
                HighlightFillColor = readColor(root, "HighlightFillColor", Defaults.HighlightFillColor),
                HighlightTextColor = readColor(root, "HighlightTextColor", Defaults.HighlightTextColor),
                AppBackgroundColor = readColor(root, "AppBackgroundColor", Defaults.AppBackgroundColor),
                WindowState = readEnum<WindowState>(root, "WindowState", Defaults.WindowState),
                WindowPosition = readRect(root, "WindowPosition", Defaults.WindowPosition),
                OnlineResources = OnlineResources.Load(root),
                DefaultOnlineReference = readString(root, "DefaultOnlineReference", String.Empty),
                HideBooksNotOnThisComputer = readBoolean(root, "HideBooksNotOnThisComputer", Defaults.HideBooksNotOnThisComputer),          
                UseHapticFeedback = readBoolean(root, "UseHapticFeedback", Defaults.UseHapticFeedback),
                UsePageFlipping = readBoolean(root, "UsePageFlipping", Defaults.UsePageFlipping),
                EnableParentalControl = readBoolean(root, "EnableParentalControl", Defaults.EnableParentalControl),
                ParentalControlPin = decryptPassword(readString(root, "ParentalControlPin", Defaults.ParentalControlPin)),
                ParentalControlPinQuestion = decryptPassword(readString(root, "ParentalControlPinQuestion", Defaults.ParentalControlPinQuestion)),
                ParentalControlPinAnswer = decryptPassword(readString(root, "ParentalControlPinAnswer", Defaults.ParentalControlPinAnswer)),
                FilterAdultContent = readBoolean(root, "FilterAdultContent", Defaults.FilterAdultContent),
                AppInterfaceDevice = readString(root, "AppInterfaceDevice", Defaults.AppInterfaceDevice),
                DefaultPageLayout = readEnum<PageLayout>(root, "DefaultReadingViewType", Defaults.DefaultPageLayout),
                DefaultPageTransitionType = readEnum<PageTransition>(root, "DefaultPageTransitionType", Defaults.DefaultPageTransitionType),
                AutoDownload = readBoolean(root, "AutoDownload", Defaults.AutoDownload),
                LibraryLayout = readEnum<LibraryLayout>(root, "LibraryLayout", Defaults.LibraryLayout),
                LibrarySorting = readEnum<LibrarySort>(root, "LibrarySorting", Defaults.LibrarySorting),
                LibraryScaling = readDouble(root, "LibraryScaling", Defaults.LibraryScaling),
                HighlightsSortPreference = readEnum<SortType>(root, "HighlightsSortPreference", Defaults.HighlightsSortPreference),
                NotesSortPreference = readEnum<SortType>(root, "NotesSortPreference", Defaults.NotesSortPreference),
                FavoritesSortPreference = readEnum<SortType>(root, "FavoritesSortPreference", Defaults.FavoritesSortPreference),
                HttpRequestTimeout = readInt(root, "HttpRequestTimeout", Defaults.HttpRequestTimeout),
                AVStreamPort = readInt(root, "AVStreamPort", Defaults.AVStreamPort),
                ForceStoreCrash = readBoolean(root, "ForceStoreCrash", Defaults.ForceStoreCrash)
            };

            // Example: StoreCurrency USD and ToBeCurrentCurrency EUR in the file give
            // StoreCurrency EUR. ToBeCurrentCurrency itself keeps EUR, so the same replacement
            // repeats on every load until that value is cleared.
            if(!string.IsNullOrEmpty(settings.ToBeCurrentCurrency))
                settings.StoreCurrency = settings.ToBeCurrentCurrency;

            return settings;
        }

        /// <summary>
        /// Writes to SettingsPath under WorkingDirectory.
        /// </summary>
        public void Save()
        {
            Save(SettingsPath);
        }

 

        /// <summary>
        /// Rebuilds the whole document from the current values each time, so any element in the old
        /// file that is not listed here is dropped. Element order need not match Load, which looks
        /// elements up by name.
        /// </summary>
        public void Save(string path)
        {
            // A null value such as Username = null becomes an empty element, which reads back as
            // an empty string rather than null. Booleans and doubles are written in invariant XML
            // form (true, 1.5), which readBoolean and readDouble accept. Enums are written as
            // member names for Enum.Parse, and colors are written through Color.ToString as
            // #AARRGGBB, which ColorConverter parses back.
            XDocument document = new XDocument(
                new XElement("Mirevex.Settings",
                    new XElement("UICulture", UICulture),
                    new XElement("StoreCurrency", this.StoreCurrency),
                    new XElement("BillingCurrency", this.BillingCurrency), 
                    new XElement("ToBeCurrentCurrency", this.ToBeCurrentCurrency), 
                    new XElement("ShowCurrency", this.ShowCurrency),
                    new XElement("Goodreads1", encryptPassword(this.GoodReadsAccessToken)),
                    new XElement("Goodreads2", encryptPassword(this.GoodReadsAccessSecret)),
                    new XElement("Goodreads3", encryptPassword(this.GoodReadsConsumerKey)), 
                    new XElement("GoodreadsUserId", encryptPassword(this.GoodReadsUserId)),
                    new XElement("TwitterAccessToken", encryptPassword(this.TwitterAccessToken)),
                    new XElement("TwitterTokenSecret", encryptPassword(this.TwitterTokenSecret)),
                    new XElement("FacebookAccessToken", encryptPassword(this.FacebookAccessToken)),
                    new XElement("FacebookUsername", encryptPassword(this.FacebookUsername)),
                    new XElement("HasReadingTourRunForFixed", HasReadingTourRunForFixed),
                    new XElement("HasReadingTourRunForFlow", HasReadingTourRunForFlow),
                    new XElement("Username", Username),
                    new XElement("Password", encryptPassword(Password)),
                    new XElement("LibraryId", LibraryId),
                    new XElement("LibraryPinRequired", LibraryPinRequired),
                    new XElement("RememberPassword", RememberPassword),
                    new XElement("RememberCard", RememberCard),
                    new XElement("MasterScale", MasterScale),
                    new XElement("SmartZoom", SmartZoom),
                    new XElement("MasterBrightness", MasterBrightness),
                    new XElement("BckgColorBrightness", BckgColorBrightness),
                    new XElement("EnableAccessibleMode", EnableAccessibleMode),
                    new XElement("SetAccessibilityModeOnce", SetAccessibilityModeOnce),
                    new XElement("EnableAnimation", EnableAnimation),
                    new XElement("SoftwareRendering", SoftwareRendering),
                    new XElement("PerspectiveViewEnabled", PerspectiveViewEnabled),
                    new XElement("EULAAccepted", EULAAccepted),
                    new XElement("EnableSounds", EnableSounds),
                    new XElement("CustomProxy", CustomProxy),
                    new XElement("CurrentTheme", CurrentTheme), 
                    new XElement("LibraryDirectory", LibraryDirectory),
                    new XElement("PublicLibraryDirectory", PublicLibraryDirectory),
                    new XElement("ReadingMode", ReadingMode),
                    new XElement("ReadingUnit", ReadingUnit),
                    new XElement("MasterRate", MasterRate),
                    new XElement("SpeechLanguage", SpeechLanguage),
                    new XElement("SpeechVoice", SpeechVoice),
                    new XElement("HighlightFillColor", HighlightFillColor),
                    new XElement("HighlightTextColor", HighlightTextColor),
                    new XElement("AppBackgroundColor", AppBackgroundColor),
                    new XElement("WindowState", WindowState),
                    new XElement("WindowPosition",
                        new XElement("X", WindowPosition.X),
                        new XElement("Y", WindowPosition.Y),
                        new XElement("Width", WindowPosition.Width),
                        new XElement("Height", WindowPosition.Height)
                        ),
                    new XElement("HideBooksNotOnThisComputer", HideBooksNotOnThisComputer),
                    new XElement("UseHapticFeedback", UseHapticFeedback),
                    new XElement("UsePageFlipping", UsePageFlipping),
                    new XElement("EnableParentalControl", EnableParentalControl),
                    new XElement("ParentalControlPin", encryptPassword(ParentalControlPin)),
                    new XElement("ParentalControlPinQuestion", encryptPassword(ParentalControlPinQuestion)),
                    new XElement("ParentalControlPinAnswer", encryptPassword(ParentalControlPinAnswer)),
                    new XElement("FilterAdultContent", FilterAdultContent),
                    new XElement("AppInterfaceDevice", AppInterfaceDevice), 
                    new XElement("DefaultReadingViewType", DefaultPageLayout),
                    new XElement("DefaultPageTransitionType", DefaultPageTransitionType),
                    new XElement("DefaultOnlineReference",DefaultOnlineReference),
                    new XElement("AutoDownload", AutoDownload),
                    new XElement("LibraryLayout", LibraryLayout),
                    new XElement("LibrarySorting", LibrarySorting),
                    new XElement("LibraryScaling", LibraryScaling),
                    new XElement("HighlightsSortPreference", HighlightsSortPreference),
                    new XElement("NotesSortPreference", NotesSortPreference),
                    new XElement("FavoritesSortPreference", FavoritesSortPreference),
                    new XElement("HttpRequestTimeout", HttpRequestTimeout),
                    new XElement("AVStreamPort", AVStreamPort),
                    new XElement("ForceStoreCrash", ForceStoreCrash),
                    OnlineResources.Save(Instance.OnlineResources)));

            // Lets callers pass null to mean the standard settings file.
            if (path == null)
                path = SettingsPath;

            // A write failure is logged and swallowed, so callers are not told that the file was
            // not written.
            try { File.WriteAllText(path, document.ToString()); }
            catch (Exception e) { LogHelper.WriteToLog(e); }
        }

        /// <summary>
        /// Returns the generated key followed by the ciphertext as one string; decryptPassword
        /// takes the first 16 characters as the key, so the two agree only while CreateSymKey
        /// returns exactly 16 characters. Empty input and any failure both yield null, which Save
        /// writes as an empty element.
        /// </summary>
        static public  String encryptPassword(string password)
        {
            // this won't protect this info if the malfeasant can execute the program.
            // but it will offer protection against reverse-engineering.
            if (string.IsNullOrEmpty(password)) return null;

            try
            {
                // A key is created for each call and stored with its own value, so no separate key
                // has to be kept anywhere.
                string k1 = Encryption.CreateSymKey();
                string b1 = Encryption.SymEncrypt(password, k1);
                string blob = k1 + b1;
                return blob;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Splits the stored string into the 16-character key prefix and the ciphertext after it,
        /// which is the layout encryptPassword produces. Null or empty input, a string shorter than
        /// 16 characters (Substring throws) and any decryption failure all return null.
        /// </summary>
        static public String decryptPassword(string blob)
        {
            if (string.IsNullOrEmpty(blob)) return null;

            try
            {
                string k2 = blob.Substring(0, 16);
                string b2 = blob.Substring(16);
                string u = Encryption.SymDecrypt(b2, k2);
                return u;
            }
            catch (Exception)
            {
            }
            return null;
        }

        #region read & parse XML utility functions

        /// <summary>
        /// Expects one element with X, Y, Width and Height children, each parsed with the invariant
        /// culture to match how Save writes doubles. A missing child, a bad number, a missing or
        /// repeated outer element, or a negative Width or Height (the Rect setter throws) all
        /// return the default.
        /// </summary>
        private static Rect readRect(XElement root, string elementName, Rect defaultValue)
        {
            try
            {
                return (from element in root.Elements(elementName)
                        select new Rect
                        {
                            X = Convert.ToDouble(element.Element("X").Value, CultureInfo.InvariantCulture),
                            Y = Convert.ToDouble(element.Element("Y").Value, CultureInfo.InvariantCulture),
                            Width = Convert.ToDouble(element.Element("Width").Value, CultureInfo.InvariantCulture),
                            Height = Convert.ToDouble(element.Element("Height").Value, CultureInfo.InvariantCulture)
                        }).Single();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Single throws when there are no matching elements or more than one, so two Username
        /// elements yield Defaults.Username. An empty element returns an empty string, not the
        /// default.
        /// </summary>
        private static String readString(XElement root, String elementName, String defaultValue)
        {
            try
            {
                return (from element in root.Elements(elementName)
                        select element.Value).Single();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }


        /// <summary>
        /// Convert.ToBoolean accepts true or false in any letter case and ignores surrounding
        /// spaces; other text such as 1 or yes falls back to the default.
        /// </summary>
        private static Boolean readBoolean(XElement root, String elementName, Boolean defaultValue)
        {
            try
            {
                return (from element in root.Elements(elementName)
                        select Convert.ToBoolean(element.Value)).Single();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Invariant parsing, so 1.5 reads correctly even under a culture that writes 1,5.
        /// </summary>
        private static Double readDouble(XElement root, String elementName, Double defaultValue)
        {
            try
            {
                return (from element in root.Elements(elementName)
                        select Convert.ToDouble(element.Value, CultureInfo.InvariantCulture)).Single();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Convert.ToInt32 parses with the current culture; text beyond the Int32 range throws
        /// OverflowException and gives the default.
        /// </summary>
        private static Int32 readInt(XElement root, String elementName, Int32 defaultValue)
        {
            try
            {
                return (from element in root.Elements(elementName)
                        select Convert.ToInt32(element.Value)).Single();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Accepts any form ColorConverter understands, such as #AARRGGBB, #RRGGBB or a named color
        /// like White; anything else gives the default.
        /// </summary>
        private static Color readColor(XElement root, String elementName, Color defaultValue)
        {
            try
            {
                return (from element in root.Elements(elementName)
                        select (Color)ColorConverter.ConvertFromString(element.Value)).Single();

            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Enum.Parse matches names case-sensitively and also accepts numeric text, so 3 parses
        /// even when no member has that value. A T that is not an enum makes Parse throw, which
        /// also returns the default.
        /// </summary>
        private static T readEnum<T>(XElement root, String elementName, T defaultValue)
        {
            try
            {
                return
                    (T)(from element in root.Elements(elementName)
                     select Enum.Parse(typeof(T), element.Value)).Single();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
#endregion



        /// <summary>
        /// Raised only by EnableAccessibleMode, LibraryLayout, LibrarySorting and LibraryScaling,
        /// the four setters that call UpdateProperty, or by outside calls to NotifyChanges.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Compares with Object.Equals, so assigning the same value again, for example
        /// LibraryScaling 1.0 when it is already 1.0, stores nothing and raises nothing.
        /// </summary>
        void UpdateProperty<T>(String name, ref T storage, T value)
        {
            if (!Object.Equals(storage, value))
            {
                storage = value;
                NotifyChanges(name);
            }
        }

        /// <summary>
        /// Public, so other code can raise a change for any property name; it does nothing when
        /// there are no subscribers.
        /// </summary>
        public void NotifyChanges(String property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
