/*
 * Builds one configuration object per branded edition of the application and the URLs it uses to
 * reach the book services. SetPlatform maps an edition name to a Platform built by an object
 * initializer, stores it in Instance and then raises PlatformInitialized so listeners can read the
 * settings. Each Platform owns a MirevexServicesUrlSet whose EnvironmentUrls picks the proxy,
 * Production or Test UrlSet. Each UrlSet builds service addresses from its BaseUri or CDNBaseUri
 * and appends client query arguments taken from a lazily built ClientEnvironmentDetails.
 * PerformanceProfile and UserSettings must be ready before a Platform is built or its client
 * details are first read.
 */
using System;
using System.Linq;
using System.Text;

using System.Configuration;
using System.Web.Configuration;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using TORVALIX.Diagnostics;
using System.Windows;
using TORVALIX.Windows.Controls;
using System.Runtime.InteropServices;
using TORVALIX.Globalization;
using System.Reflection;

namespace TORVALIX.Configuration
{
    /// <summary>
    /// Holds every per-edition setting. The single live object is reached through the static
    /// Instance, which SetPlatform assigns.
    /// </summary>
    public class Platform
    {
        /// <summary>
        /// The edition-name constants below are the labels that SetPlatform switches on. A name
        /// that matches none of them builds no Platform.
        /// </summary>
        public const string AppName = "Midezo";
        public const string HPComputers = "HPComputers";
        public const string Solvimex = "Solvimex";
        public const string SolvimexDualScreen = "SolvimexDualScreen";
        public const string Dell = "Dell";
        public const string TORVALIX = "TORVALIX";
        public const string ContentQA = "ContentQA";
        public const string MBM = "MBM";
        public const string IOS = "IOS";
        public const string AXIS = "AXIS";
        public const string Quavilor = "Quavilor";

        /// <summary>
        /// These private constants are read by the nested UrlSet subclasses, which as nested types
        /// can reach the enclosing class's private members.
        /// </summary>
        private const string PROD_MIREVEX_SERVICES_URI = "https://prodservices.bookstore.example/";
        private const string DEV_MIREVEX_SERVICES_URI = "https://devservices.bookstore.example/";
        private const string DEBUG_MIREVEX_SERVICES_URI = "http://127.0.0.1:81/";

        /// <summary>
        /// The CDN hosts pair with the service hosts above. DebugUrls reuses the production CDN
        /// rather than a debug one.
        /// </summary>
        private const string PROD_MIREVEX_CDN_URI = "http://cdn.bookstore.example/";
        private const string DEV_MIREVEX_CDN_URI = "http://devcdn.bookstore.example/";

        public const string BookVaultAuthId = "<BOOK_VAULT_AUTH_ID>";
        public const string BookVaultAuthToken = "<BOOK_VAULT_AUTH_TOKEN>";

        // Raise this event to inform others there are Platform settings that can be used.
        public static event EventHandler PlatformInitialized;

        // The object that has the Platform instance.
        public static Platform Instance { get; set; }

        // The Platform's identifying name.
        public string Name { get; set; }

        // Whether we need to create a fake AutomationPeer when querying screen readers.
        public bool FakeAutomationPeer { get; set; }

        // Whether we show the Spash screen on our Initialized.
        public bool SplashScreen { get; set; }

        // The filename of the Spash screen graphic.
        public string SplashScreenFileName { get; set; }

        // Whether we should load the BookVault on our Initialized.
        public bool LoadBookVault { get; set; }

        // What the Default delay should be for Hover Controls like HoverImage and HoverButton.
        public TimeSpan HoverDelay { get; set; }

        // Whether we should default to Software Rendering or not.
        public bool SoftwareRendering { get; set; }

        // What the Delay when clicking should be before the Book starts opening up (so as to allow ripple effects to happen first).
        public TimeSpan OpenBookDelay { get; set; }

        /// <summary>
        /// This default is copied from PerformanceProfile in the constructor, as are
        /// SoftwareRendering and PerspectiveViewEnabled.
        /// </summary>
        public bool DefaultEnableAnimation { get; set; }

        public string CustomName { get; set; }

        public string CustomPathName { get; set; }

        public bool HasCustomGraphics { get; set; }

        public bool HasCustomLibraryName { get; set; }

        public bool PerspectiveViewEnabled { get; set; }

        public bool PreserveWindowSize { get; set; }

        public bool LoadEULAWindow { get; set; }

        public bool AllowGoogleorBing { get; set; }

        public bool UseBrightnessControl { get; set; }

        public bool ShowWelcomeInstructions { get; set; }

        public bool SupportsDualScreen { get; set; }

        public bool SupportsEnhancedTouch { get; set; }

        public bool SupportsHapticFeedback { get; set; }

        /// <summary>
        /// The constructor starts at theme 0, and some editions raise it to 1 in their
        /// initializers.
        /// </summary>
        public int CurrentTheme { get; set; }

        public bool HideShoppingCapability { get; set; }

        public string DefaultHighlightFillColor { get; set; }

        public string WelcomeUrl { get; set; }

        public string HelpUrl { get; set; }

        public string StartUrl { get; set; }

        public string CopyrightUrl { get; set; }

        public string TermsUrl { get; set; }

        public string PrivacyUrl { get; set; }

        public string ContactUsUrl { get; set; }

        /// <summary>
        /// An edition's store link, set in its initializer. The StoreProductionUrl and StoreTestUrl
        /// properties below have private setters and are not assigned in this class.
        /// </summary>
        public string StoreUrl { get; set; }

        public string StoreProductionUrl { get; private set; }

        public string StoreTestUrl { get; private set; }

        public string RegistrationUrl { get; set; }

        public string UpdateUrl { get; set; }
        /// <summary>
        /// The file name may hold a '*' where other code is expected to insert a culture, for
        /// example "Dell/Dell-*-EULA.rtf". The SOLVIMEX name has no '*' and contains a space before
        /// ".rtf".
        /// </summary>
        public string EULAfilename { get; set; }
        public int StoreID { get; set; }
        public string SiteKey { get; set; }
        public string StoreUrlId { get; set; }
        public bool Show3Thumbnails { get; set; }

        /// <summary>
        /// These four are public fields, not properties, so data binding that needs properties will
        /// not see them.
        /// </summary>
        public string AppId;
        public bool PutCommandLineBookInLibrary;
        public bool ShowBookFilePath;
        public bool ShowBookInfoWhenHoverTitleClicked;

        public string PlayReadyServerProductionUrl { get; set; }
        public string PlayReadyServerTestUrl { get; set; }

        public string BookVaultServiceProductionUrl { get; set; }
        public string BookVaultServiceTestUrl { get; set; }
        
        public string MidezoVendorServiceProductionUrl { get; set; }
        public string MidezoVendorServiceTestUrl { get; set; }

        public string SolmeliaAuthorityProductionUrl { get; set; }
        public string SolmeliaAuthorityTestUrl { get; set; }

        // Facebook App Id and App Secret key
        public string FacebookAppId { get; set; }
        public string FacebookAppSecret { get; set; }

        // Twitter App Id and App Secret key
        public string TwitterAppId { get; set; }
        public string TwitterAppSecret { get; set; }

        /// <summary>
        /// The default is AutoDetect. Only the dual-screen edition overrides it, with DoublePage.
        /// </summary>
        public PageLayout DefaultPageLayout { get; set; }

        /// <summary>
        /// Sets the defaults every edition starts from. An object initializer assigns its listed
        /// members after this constructor has run, so each case in SetPlatform overrides only what
        /// it names and keeps these values for the rest.
        /// </summary>
        public Platform()
        {
            // Facebook App Id and Secret
            FacebookAppId = "<FACEBOOK_APP_ID>";
            FacebookAppSecret = "<FACEBOOK_APP_SECRET>";

            // Twitter App Id and Secret
            TwitterAppId = "<TWITTER_APP_ID>";
            TwitterAppSecret = "<TWITTER_APP_SECRET>";
            
            // Default settings
            FakeAutomationPeer = false;
            // Splash screen, EULA window and BookVault loading are all on by default. ContentQA,
            // IOS and AXIS turn the EULA window off.
            SplashScreen = true;
            LoadEULAWindow = true;
            LoadBookVault = true;
            SplashScreenFileName = "Arcadia.png";
            // Delays are fixed here. Example: a hover control waits 300 ms, and a book opens 1000
            // ms after the click, except in the dual-screen edition, which sets 10 ms.
            HoverDelay = TimeSpan.FromMilliseconds(300);
            OpenBookDelay = TimeSpan.FromMilliseconds(1000);
            // These three read PerformanceProfile.Instance, so that profile must be initialized
            // before any Platform is constructed.
            SoftwareRendering = PerformanceProfile.Instance.UseSoftwareRendering;
            DefaultEnableAnimation = PerformanceProfile.Instance.EnableAnimation;
            PerspectiveViewEnabled = PerformanceProfile.Instance.Enable3DBook;
            HasCustomGraphics = false;
            HasCustomLibraryName = false;
            PreserveWindowSize = true;
            AllowGoogleorBing = true;
            UseBrightnessControl = true;
            ShowWelcomeInstructions = true;
            SupportsDualScreen = false;
            SupportsEnhancedTouch = true;
            SupportsHapticFeedback = false;
            Show3Thumbnails = false;
            CurrentTheme = 0;
            // This is an ARGB hex string. The Solvimex editions replace it with their own value.
            DefaultHighlightFillColor = "#99000000";
            HideShoppingCapability = false;

            // ConfigurationManager.AppSettings returns null for a missing key, so any of these
            // service URLs is null when the application config lacks it.
            PlayReadyServerTestUrl = ConfigurationManager.AppSettings["PlayReadyServerTestUrl"];
            PlayReadyServerProductionUrl = ConfigurationManager.AppSettings["PlayReadyServerProductionUrl"];
            BookVaultServiceTestUrl = ConfigurationManager.AppSettings["BookVaultServiceTestUrl"];
            BookVaultServiceProductionUrl = ConfigurationManager.AppSettings["BookVaultServiceProductionUrl"];
            SolmeliaAuthorityProductionUrl = ConfigurationManager.AppSettings["SolmeliaAuthorityProductionUrl"];
            SolmeliaAuthorityTestUrl = ConfigurationManager.AppSettings["SolmeliaAuthorityTestUrl"];
            MidezoVendorServiceTestUrl = ConfigurationManager.AppSettings["MidezoVendorServiceTestUrl"];
            MidezoVendorServiceProductionUrl = ConfigurationManager.AppSettings["MidezoVendorServiceProductionUrl"];

            // These are the options the diagnostic editions (ContentQA, IOS, AXIS) turn on.
            // ContentQA alone also sets PutCommandLineBookInLibrary.
            PutCommandLineBookInLibrary = false;
            ShowBookFilePath = false;
            ShowBookInfoWhenHoverTitleClicked = false;

            DefaultPageLayout = PageLayout.AutoDetect;
        }

        /// <summary>
        /// Sets the Platform to the named configuration and raises PlatformInitialized.
        ///
        /// THIS SHOULD ONLY EVER BE CALLED ONCE! (DURING APP INITIALIZATION)
        /// </summary>
        public static void SetPlatform(string name)
        {
            // Both locals stay null when name matches no case. Instance then becomes null and the
            // event still fires.
            Platform platform = null;            
            string webInfoUrl = null;

            // The match is an exact, case-sensitive string comparison against the constants above.
            switch (name)
            {
                case Platform.HPComputers:
                    webInfoUrl = "http://www.appinfo.example/1010/{0}/";
                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "Mirevex",
                        CustomPathName = "Mirevex",
                        
                        StoreUrl = "https://store1.retail.example",
                        RegistrationUrl = "http://www.vendor.example",
                        UpdateUrl = "http://update.appinfo.example/HP/",
                        EULAfilename = "HPCOMPUTERS-*-EULA.rtf",
                        StoreID = 12871,
                        SiteKey = "<HP_SITE_KEY>",
                        StoreUrlId = "hp",
                        AppId = "APPID-OEM-HP-001-",

                        HelpUrl = "http://www.vendor.example/1010/en/help.htm",
                        StartUrl = "http://www.vendor.example/1010/en/start.htm",
                        CopyrightUrl = "http://www.vendor.example/1010/en/copyright.htm",
                        TermsUrl = "http://www.vendor.example/1010/en/terms.htm",
                        PrivacyUrl = "http://www.vendor.example/1010/en/privacy.htm",
                        ContactUsUrl = "http://www.vendor.example/1010/en/contact.htm",
                    };
                    // webInfoUrl still holds a {0} placeholder. SetupWebPages appends page names
                    // after it, so the page URLs need LocalizeUrl before use.
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
                // Differs from the previous edition mainly in theme 1 and its own store, update,
                // EULA and key values. PreserveWindowSize repeats the default.
                case Platform.Dell:
                    webInfoUrl = "http://www.appinfo.example/1030/{0}/";
                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "Mirevex",
                        CustomPathName = "Mirevex",
                        
                        CurrentTheme = 1,
                        PreserveWindowSize = true,
                        StoreUrl = "http://www.oem2.example",
                        RegistrationUrl = "http://www.oem2.example",
                        UpdateUrl = "http://update.appinfo.example/DELL/",
                        EULAfilename = "Dell/Dell-*-EULA.rtf",
                        StoreID = 12872,
                        SiteKey = "<DELL_SITE_KEY>",

                        HelpUrl = "http://www.vendor.example/1030/en/help.htm",
                        StartUrl = "http://www.vendor.example/1030/en/start.htm",
                        CopyrightUrl = "http://www.vendor.example/1030/en/copyright.htm",
                        TermsUrl = "http://www.vendor.example/1030/en/terms.htm",
                        PrivacyUrl = "http://www.vendor.example/1030/en/privacy.htm",
                        ContactUsUrl = "http://www.vendor.example/1030/en/contact.htm",
                        StoreUrlId = "dell",
                        AppId = "APPID-OEM-DELL-001-",
                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
                case Platform.Solvimex:
                    // The Solvimex editions do not call SetupWebPages. Their page URLs are the
                    // inline ones, and WelcomeUrl keeps its {0} for LocalizeUrl.
                    platform = new Platform
                    {
                        Name = Solvimex,
                        CustomName = "Book Place",
                        CustomPathName = "Book Place",
                        
                        HasCustomGraphics = true,

                        AllowGoogleorBing = false,

                        CurrentTheme = 1,

                        DefaultHighlightFillColor = "#FFFF0000",

                        WelcomeUrl = "http://www.oem3store.example/{0}/Welcome.htm",

                        HelpUrl = "http://www.oem3store.example/solvimex_help.html",
                        StartUrl = "http://www.oem3store.example/solvimex_getting_started.html",
                        CopyrightUrl = "http://www.oem3store.example/copyright-notice/",
                        TermsUrl = "http://www.oem3store.example/terms-conditions/",
                        PrivacyUrl = "http://www.oem3store.example/privacy-policy/",
                        ContactUsUrl = "http://www.oem3store.example/shop/screens/contact_us/index.jsp",

                        StoreUrl = "http://www.oem3store.example",
                        RegistrationUrl = "http://www.oem3store.example/shop/screens/account/authenticate.jsp",
                        UpdateUrl = "http://update.appinfo.example/SOLVIMEX/",
                        EULAfilename = "SOLVIMEX-en-US-EULA .rtf",
                        StoreID = 12873,
                        SiteKey = "<SOLVIMEX_SITE_KEY>",
                        StoreUrlId = "solvimex",
                        AppId = "APPID-OEM-SOLVIMEX-001-",

                        SplashScreenFileName = "Solvimex.png",
                    };
                    break;
                // Name is set to the Solvimex constant, not to the passed name. Code comparing
                // Instance.Name against Platform.Solvimex therefore matches this edition too.
                // SplashScreenFileName is not set here, so it keeps the constructor's default
                // file.
                case Platform.SolvimexDualScreen:
                    // Like the single-screen case, this initializer sets every page URL inline
                    // with no SetupWebPages call, so WelcomeUrl keeps its {0}.
                    platform = new Platform
                    {
                        Name = Solvimex,
                        OpenBookDelay = TimeSpan.FromMilliseconds(10),
                        
                        CustomName = "Solvimex Book Place",
                        CustomPathName = "Book Place",
                        
                        HasCustomGraphics = true,
                        PreserveWindowSize = false,
                        AllowGoogleorBing = false,
                       
                        SupportsDualScreen = true,
                        SupportsHapticFeedback = true,
                        DefaultPageLayout = PageLayout.DoublePage,

                        CurrentTheme = 1,
                        DefaultHighlightFillColor = "#FFFF0000",

                        WelcomeUrl = "http://www.oem3store.example/{0}/Welcome.htm",

                        HelpUrl = "http://www.oem3store.example/solvimex_help.html",
                        StartUrl = "http://www.oem3store.example/solvimex_getting_started.html",
                        CopyrightUrl = "http://www.oem3store.example/solvimex_copyright.html",
                        TermsUrl = "http://www.oem3store.example/solvimex_terms_and_conditions.html",
                        PrivacyUrl = "http://www.oem3store.example/solvimex_privacy_policy.html",
                        ContactUsUrl = "http://www.oem3store.example/shop/screens/contact_us/index.jsp",

                        RegistrationUrl = "http://www.oem3store.example/shop/screens/account/authenticate.jsp",
                        StoreUrl = "http://www.oem3store.example",
                        UpdateUrl = "http://update.appinfo.example/SOLVIMEXDUALSCREEN/",
                        EULAfilename = "SOLVIMEX-en-US-EULA .rtf",
                        StoreID = 12873,
                        SiteKey = "<SOLVIMEX_SITE_KEY>",
                        StoreUrlId="solvimex",
                        AppId = "APPID-OEM-SOLVIMEX-001-",
                    };
                    break;
                // The only edition here that hides shopping. It shares the update address and EULA
                // file with the TORVALIX case but has its own store ID and keys.
                case Platform.MBM:
                    webInfoUrl = "http://www.appinfo.example/1040/{0}/";
                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "Axis 360",
                        CustomPathName = "Axis 360",
                        
                        HideShoppingCapability = true,
                        RegistrationUrl = "http://www.vendor.example",
                        StoreUrl = "http://www.vendor.example",
                        UpdateUrl = "http://update.appinfo.example/TORVALIX/",
                        EULAfilename = "EULAMirevex.rtf",
                        StoreID = 12478,
                        SiteKey = "<MBM_SITE_KEY>",
                        StoreUrlId = MBM,
                        AppId = "APPID-OEM-MBM-001-",
                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;

                // SplashScreenFileName and HideShoppingCapability are set to the same values the
                // constructor already gives.
                case Platform.TORVALIX:
                    webInfoUrl = "http://www.appinfo.example/1000/{0}/";

                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "Axis 360",
                        CustomPathName = "Axis 360",

                        RegistrationUrl = "http://www.vendor.example",
                        StoreUrl = "http://www.vendor.example",
                        UpdateUrl = "http://update.appinfo.example/TORVALIX/",
                        EULAfilename = "EULAMirevex.rtf",
                        StoreID = 12841,
                        SiteKey="<TORVALIX_SITE_KEY>",
                        StoreUrlId="torvalix",
                        AppId = "APPID-OEM-TORVALIX-001-",
                        SplashScreenFileName = "Arcadia.png",
                        HideShoppingCapability = false,

                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
                // Shares StoreID, SiteKey and StoreUrlId with TORVALIX, but has its own AppId and
                // update address. It skips the EULA window and turns on the book-path and
                // hover-info options.
                case Platform.ContentQA:
                    // Uses the same web-info base as the TORVALIX case, so its help, terms and
                    // other pages resolve to the same addresses.
                    webInfoUrl = "http://www.appinfo.example/1000/{0}/";

                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "MirevexQA",
                        CustomPathName = "Mirevex",

                        LoadEULAWindow = false,

                        RegistrationUrl = "http://www.vendor.example",
                        StoreUrl = "http://www.vendor.example",
                        UpdateUrl = "http://update.appinfo.example/CONTENTQA/",
                        EULAfilename = "EULAMirevex.rtf",
                        StoreID = 12841,
                        SiteKey = "<TORVALIX_SITE_KEY>",
                        StoreUrlId = "torvalix",
                        AppId = "APPID-OEM-CONTENTQA-001-",

                        PutCommandLineBookInLibrary=true,
                        ShowBookFilePath=true,
                        ShowBookInfoWhenHoverTitleClicked=true,
                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
                // Like AXIS below, it skips the EULA window and shows book paths and hover info.
                // Unlike ContentQA, it leaves PutCommandLineBookInLibrary false.
                case Platform.IOS:
                    webInfoUrl = "http://www.appinfo.example/1090/{0}/";

                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "MirevexIOS",
                        CustomPathName = "MirevexIOS",

                        LoadEULAWindow = false,

                        RegistrationUrl = "http://mobile.appinfo.example",
                        StoreUrl = "http://mobile.appinfo.example",
                        UpdateUrl = "http://update.appinfo.example/MirevexIOS/",
                        EULAfilename = "EULAMirevex.rtf",
                        StoreID = 12555,
                        SiteKey = "<IOS_SITE_KEY>",
                        StoreUrlId = "ios",
                        AppId = "APPID-OEM-IOS-001-",

                        ShowBookFilePath = true,
                        ShowBookInfoWhenHoverTitleClicked = true,
                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
                case Platform.AXIS:
                    webInfoUrl = "http://www.appinfo.example/1080/{0}/";

                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "Mirevex",
                        CustomPathName = "Mirevex",

                        LoadEULAWindow = false,

                        RegistrationUrl = "http://mobile.appinfo.example",
                        StoreUrl = "http://mobile.appinfo.example",
                        UpdateUrl = "http://update.appinfo.example/MirevexAXIS/",
                        EULAfilename = "EULAMirevex.rtf",
                        StoreID = 12649,
                        SiteKey = "<AXIS_SITE_KEY>",
                        StoreUrlId = Platform.AXIS,
                        AppId = "APPID-OEM-AXIS-001-",

                        ShowBookFilePath = true,
                        ShowBookInfoWhenHoverTitleClicked = true,
                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
                case Platform.Quavilor:
                    webInfoUrl = "http://www.appinfo.example/1050/{0}/";

                    platform = new Platform
                    {
                        Name = name,
                        CustomName = "Mirevex",
                        CustomPathName = "Mirevex",

                        RegistrationUrl = "http://www.vendor.example",
                        StoreUrl = "http://www.vendor.example",
                        UpdateUrl = "http://update.appinfo.example/Quavilor/",
                        EULAfilename = "EULAMirevex.rtf",
                        StoreID = 12675,
                        SiteKey = "<QUAVILOR_SITE_KEY>",
                        StoreUrlId = "QUAVILOR",
                        AppId = "APPID-OEM-QUAVILOR-001-",
                    };
                    Platform.SetupWebPages(platform, webInfoUrl);
                    break;
            }

            // Instance is assigned before the event fires, so handlers can read either the sender
            // or Platform.Instance. A second call replaces the object and raises the event again.
            Instance = platform;

            RaiseOnPlatformInitialized();
        }

        /// <summary>
        /// Fills the page URLs from a base that ends in "{0}/". Example: with base ".../1010/{0}/",
        /// HelpUrl becomes ".../1010/{0}/help.htm", and LocalizeUrl later turns the {0} into a
        /// two-letter language code.
        /// </summary>
        private static void SetupWebPages(Platform platform, string webInfoUrl)
        {
            // WelcomeUrl and ContactUsUrl are fixed addresses with no {0}. They are the same for
            // every edition that calls this method and replace any initializer values.
            platform.WelcomeUrl = "http://demo.libraryservice.example";

            platform.HelpUrl = webInfoUrl + "help.htm";
            platform.StartUrl = webInfoUrl + "start.htm";
            platform.CopyrightUrl = webInfoUrl + "copyright.htm";
            platform.TermsUrl = webInfoUrl + "terms.htm";
            platform.PrivacyUrl = webInfoUrl + "privacy.htm";
            platform.ContactUsUrl = "http://help.libraryservice.example/articles/General/Getting-Started-with-a-Windows-PC-or-Mac/?l=en_US&fs=Search&pn=1&rc=Customer";
        }

        /// <summary>
        /// Fills the {0} placeholder with the first two characters of the UI culture. Example:
        /// "fr-FR" gives "fr", so ".../{0}/Welcome.htm" becomes ".../fr/Welcome.htm". A URL without
        /// a placeholder comes back unchanged. UserSettings.Instance.UICulture must be at least two
        /// characters long, or Substring throws.
        /// </summary>
        public static String LocalizeUrl(String url) {
            return String.Format(url, UserSettings.Instance.UICulture.Substring(0,2));
        }

        /// <summary>
        /// Win32 call that writes the current visual style's file, color and size names into
        /// caller-supplied StringBuilders, each limited by the count that follows it. It returns an
        /// HRESULT, 0 on success.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
        public static extern int GetCurrentThemeName(
                StringBuilder pszThemeFileName, int dwMaxNameChars,
                StringBuilder pszColorBuff, int dwMaxColorChars,
                StringBuilder pszSizeBuff, int cchMaxSizeChars);

        /// <summary>
        /// A public static field, so any code can reassign it at run time.
        /// </summary>
        public static Version MinimumPackagerVersion = new Version("1.0.0.0");

        /// <summary>
        /// The null check skips raising the event when no handler has subscribed. The sender passed
        /// is Instance.
        /// </summary>
        private static void RaiseOnPlatformInitialized()
        {
            if (PlatformInitialized != null)
                PlatformInitialized(Instance, EventArgs.Empty);
        }

        /// <summary>
        /// Each Platform instance has its own URL set. Values cached inside it, such as client
        /// details and environment info, are therefore per Platform object.
        /// </summary>
        public readonly MirevexServicesUrlSet MirevexServicesUrls = new MirevexServicesUrlSet();
        /// <summary>
        /// Groups the five fixed environments and a local proxy under one object. Callers normally
        /// go through EnvironmentUrls rather than picking a set themselves.
        /// </summary>
        public class MirevexServicesUrlSet
        {
            /// <summary>
            /// Each set is created once with this object and is readonly, so its lazily cached
            /// ClientDetails and envInfo persist for the life of the Platform.
            /// </summary>
            public readonly MirevexServicesUrlSet.DebugUrls Debug = new MirevexServicesUrlSet.DebugUrls();
            public readonly MirevexServicesUrlSet.BTProductionUrls BTProduction = new MirevexServicesUrlSet.BTProductionUrls();
            public readonly MirevexServicesUrlSet.DevUrls Dev = new MirevexServicesUrlSet.DevUrls();
            public readonly MirevexServicesUrlSet.TestUrls Test = new MirevexServicesUrlSet.TestUrls();
            public readonly MirevexServicesUrlSet.ProductionUrls Production = new MirevexServicesUrlSet.ProductionUrls();

            public readonly MirevexServicesProxyUrls MirevexServicesProxy = new MirevexServicesProxyUrls();

            /// <summary>
            /// These ports differ from port 1972, which MirevexServicesProxyUrls uses for both
            /// hosts.
            /// </summary>
            public readonly int MirevexServicesProxyGoodReadsPort = 1973;
            public readonly int MirevexServicesProxyGoodReadsPhotosPort = 1974;

            /// <summary>
            /// Re-read from the application config on each access, so a changed setting takes
            /// effect on the next call. A missing key yields null, TryParse fails and the result is
            /// false. Parsing is case-insensitive, so "True" and "true" both enable the proxy.
            /// </summary>
            public bool UseMirevexServicesProxy
            {
                get
                {
                    bool useProxy;
                    try
                    {
                        if (!bool.TryParse(ConfigurationManager.AppSettings["useMirevexServicesProxy"], out useProxy))
                        {
                            useProxy = false;
                        }
                    }
                    catch
                    {
                        // Reading AppSettings can throw ConfigurationErrorsException when the
                        // config file is malformed. Any such failure also means no proxy.
                        useProxy = false;
                    }
                    return useProxy;
                }
            }

            /// <summary>
            /// The proxy setting is checked first, then the application's production flag.
            /// Production is used when the current Application does not implement
            /// IMirevexApplication, or when there is no Application. Only the proxy, Production or
            /// Test set is returned. Debug, Dev and BTProduction are used only when named directly.
            /// </summary>
            public UrlSet EnvironmentUrls
            {
                get
                {
                    if (UseMirevexServicesProxy)
                    {
                        return MirevexServicesProxy;
                    }
                    // The "as" cast yields null both when there is no current Application and when
                    // it does not implement IMirevexApplication. Both cases fall through to
                    // Production.
                    var iMirevexApplication = System.Windows.Application.Current as IMirevexApplication;
                    if (iMirevexApplication != null)
                    {
                        if (iMirevexApplication.IsUsingProduction)
                        {
                            return this.Production;
                        }
                        else
                        {
                            return this.Test;
                        }
                    }

                    return this.Production;
                          
                }
            }

            /// <summary>
            /// Base for one environment. Subclasses supply only BaseUri and CDNBaseUri, and Test
            /// also overrides OutsideUri. Every URL builder below composes from those. Most
            /// builders pass their result through AppendQueryArgumentsIntoUrl.
            /// </summary>
            public abstract class UrlSet
            {
                /// <summary>
                /// Stored on ClientDetails, so reading or writing it builds the details object if
                /// that has not happened yet. The id set here is the sessionid sent by the builders
                /// that append client arguments.
                /// </summary>
                public string BTSessionId 
                {
                    get
                    {
                        return this.ClientDetails.BTSessionId;
                    }
                    set
                    {
                        this.ClientDetails.BTSessionId = value;
                    }
                }

                public abstract string BaseUri { get; }
                public abstract string CDNBaseUri { get; }

                private ClientEnvironmentDetails clientDetails;

                /// <summary>
                /// Built on first access and then reused by this UrlSet. Its constructor reads
                /// UserSettings, the screen size and the entry assembly, so the first access must
                /// come after those are available.
                /// </summary>
                public ClientEnvironmentDetails ClientDetails
                {
                    get
                    {
                        if (clientDetails == null)
                        {
                            clientDetails = new ClientEnvironmentDetails();
                        }
                        return clientDetails;
                    }
                }

                /// <summary>
                /// Snapshot of client data taken once, when the object is constructed. Language,
                /// location and currency can be changed later through their setters. Version and
                /// screen size cannot, since they are readonly.
                /// </summary>
                public class ClientEnvironmentDetails
                {
                    public readonly string Platform = "WPF";
                    public readonly string Version;
                    public readonly double ScreenWidth;
                    public readonly double ScreenHeight;
                    /// <summary>
                    /// Fixed at 96.0. No code in this class measures the actual DPI.
                    /// </summary>
                    public readonly double ScreenDpi = 96.0;

                    public string BTSessionId { get; set; }
                    public string ClientLanguage { get; set; }
                    public string ClientLocation { get; set; }
                    public string ClientCurrency { get; set; }
                    /// <summary>
                    /// Built on each read. Example: a 1920 by 1080 primary screen gives
                    /// "Platform=WPF|" plus the entry assembly version plus "|1920x1080@96".
                    /// </summary>
                    public string ClientInformation
                    {
                        get
                        {
                            string clientInformation = "Platform=" + Platform + "|" + Version + "|" + ScreenWidth + "x" + ScreenHeight + "@" + ScreenDpi;
                            return clientInformation;
                        }
                    }

                    /// <summary>
                    /// Fills the fields in a set order. Language comes first with an "en" fallback.
                    /// Then currency, with billing preferred over store currency. Location is
                    /// derived from that currency with a "US" fallback. Currency then falls back to
                    /// "USD". Version and screen size come last.
                    /// </summary>
                    public ClientEnvironmentDetails()
                    {
                        this.ClientLanguage = global::TORVALIX.Globalization.LocalizedStrings.UICulture;
                        if (string.IsNullOrEmpty(ClientLanguage))
                        {
                            this.ClientLanguage = "en";
                        }

                        // An empty billing currency means none is set, so the store currency is
                        // used instead.
                        string clientCurrency;
                        if (string.IsNullOrEmpty(UserSettings.Instance.BillingCurrency))
                        {
                            clientCurrency = UserSettings.Instance.StoreCurrency;
                        }
                        else
                        {
                            clientCurrency = UserSettings.Instance.BillingCurrency;
                        }
                            
                        // Location is derived from the raw currency before the "USD" fallback
                        // below. When both currencies are empty, the converter gets that empty
                        // value, and a null result yields "US".
                        var converter = new CurrencyToCountryConverter();
                        var countryCode = converter.GetCountryCode(clientCurrency);
                        this.ClientLocation = countryCode;
                        if (countryCode == null)
                        {
                            this.ClientLocation = "US";
                        }
                        this.ClientCurrency = clientCurrency;

                        if (string.IsNullOrEmpty(ClientCurrency))
                        {
                            this.ClientCurrency = "USD";
                        }

						// Requires a managed entry assembly. The version string has four parts,
						// such as major.minor.build.revision.
						Version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                        // These are device-independent sizes of the primary screen only, from
                        // SystemParameters.
                        ScreenWidth = SystemParameters.PrimaryScreenWidth;
                        ScreenHeight = SystemParameters.PrimaryScreenHeight;
                    }

                    /// <summary>
                    /// Appends session, language, location, currency and client info. A null value
                    /// formats as an empty string, so an unset session id gives
                    /// "sessionid=&amp;...".
                    /// </summary>
                    public string AppendQueryArgumentsIntoUrl(string url)
                    {
                        var additionalQueryStringArguments =
                              string.Format("sessionid={0}&clientlanguage={1}&clientlocation={2}&clientcurrency={3}&clientinfo={4}",
                              this.BTSessionId,
                              this.ClientLanguage,
                              this.ClientLocation,
                              this.ClientCurrency,
                              this.ClientInformation);

                        var fullUrl = url;
                        // Chooses the separator. Example: ".../Currency/5" gets "?sessionid=...",
                        // while a search URL that already contains "?query=x" gets
                        // "&sessionid=...". Contains here is the LINQ char overload from
                        // System.Linq.
                        if (url.Contains('?'))
                        {
                            fullUrl += "&" + additionalQueryStringArguments;
                        }
                        else
                        {
                            fullUrl += "?" + additionalQueryStringArguments;
                        }

                        return fullUrl;
                    }
                }

                /// <summary>
                /// The store ID becomes the last path segment, before the client arguments are
                /// appended.
                /// </summary>
                public string GetAdServiceGetAdsUrl(int storeId)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.BaseUri + "AdAccess.svc/getads/" + storeId);
                }

                public string GetStoreInfoCurrencyUrl(int storeId)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.BaseUri + "StoreInfo.svc/Currency/" + storeId);
                }

                /// <summary>
                /// Built on the CDN base. The format already puts query after "?", so the client
                /// arguments are joined with "&amp;". The path order is store, search type, result
                /// count and page.
                /// </summary>
                public string GetSearchUrl(int storeId, string query, int numResults, int page, string bookSearchType)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("Search.svc/{0}/{1}/{2}/{3}?query={4}", 
                                                storeId, bookSearchType, numResults, page, query));
                }

                /// <summary>
                /// Detects the dev services host by a case-insensitive substring of BaseUri. That
                /// matches DevUrls, and also Test or Production whenever their configured domain
                /// contains that host.
                /// </summary>
                public string GetBrowseSubCategoriesUrl(int storeId, int categoryId, int pageSize, int pageIndex)
                {
                    // The dev route takes only store, category and page index. pageSize is dropped
                    // there and is used only by the non-dev route.
                    if (this.BaseUri.IndexOf("devservices.bookstore.example", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("NewBrowse.svc/CategoryFromBookData/{0}/{1}/{2}", 
                                                                storeId, categoryId, pageIndex));
                    }
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("NewBrowse.svc/Category/{0}/{1}/{2}/{3}", 
                                                                                                        storeId, categoryId, pageSize, pageIndex));
                }

                /// <summary>
                /// Takes the publisher key, trims it to the text between the first '&gt;' and the
                /// next '&lt;', picks a route by host and builds the browse URL.
                /// </summary>
                public string GetBrowseBooksExUrl(int storeId, string publisherKey, int pageIndex)
                {
                    // publisherKey contains several entries in it, following shows the first one
                    // "Publisher and audience|2^Publisher and audience|2||99>Publisher and audience<"
                    // The real key value is between '>' and '<', need to extract it.
                    var lpos = publisherKey.IndexOf('>');
                    var rpos = lpos > -1 ? publisherKey.IndexOf('<', lpos) : -1;
                    var key = publisherKey;
                    // If there is no '>', or no '<' after it, the whole key is used unchanged.
                    // Example: "A|2||99>Fiction<" gives "Fiction".
                    if (lpos > -1 && rpos > lpos)
                    {
                        key = publisherKey.Substring(lpos + 1, rpos - lpos - 1);
                    }

                    string urll;
                    if (this.BaseUri.IndexOf("devservices.bookstore.example", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        // Dev is with querystring, so split those publishers and pass the last one.
                         urll = "BooksFromBookData";
                        // Example: "Fiction|Adult|99" gives "99". A key with no '|' stays as it
                        // is, since Split returns one element.
                        var arry = key.Split('|');
                        var key1 = arry.LastOrDefault();
                        key = key1;
                    }
                    else
                    {
                         urll = "BooksEx";
                    }
                    
                    // The placeholders are out of order on purpose: {3} is the route and {2} the
                    // page index. The result is "Category/store/key/BooksEx/page" or, for dev,
                    // "Category/store/key/BooksFromBookData/page".
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("NewBrowse.svc/Category/{0}/{1}/{3}/{2}", 
                                                                                            storeId, key, pageIndex, urll));
                }

                public string GetCatalogBrowseCatalog(int storeId, string catalogId)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("CatalogBrowse.svc/Catalog/{0}/{1}", storeId, catalogId));
                }

                public string GetCatalogBrowseBooks(int storeId, string catalogId, int page)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("CatalogBrowse.svc/Catalog/{0}/{1}/Books/{2}", storeId, catalogId, page));
                }

                /// <summary>
                /// Unlike most builders, this returns the URL without client query arguments. The
                /// decimal is formatted with the current culture's number format.
                /// </summary>
                public string GetCurrencyUrl(string sourceCurrency, string targetCurrency, decimal originalValue)
                {
                    return this.BaseUri + string.Format("Currency.svc/exchange?source={0}&target={1}&original={2}", 
                        sourceCurrency, targetCurrency, originalValue);
                }

                public string GetRecommendationEngineUrl(string isbnNumbers)
                {
                    // isbnNumbers is inserted exactly as passed, so any list separator must
                    // already be in it.
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.BaseUri + "RecommendationEngine.svc/all?isbns=" + isbnNumbers);
                }

                /// <summary>
                /// The host of an outside service (cover images, ContentCafe). Every set but Test
                /// uses the given host; Test serves them from its own CDN base.
                /// </summary>
                protected virtual string OutsideUri(string host)
                {
                    // The base version ignores the environment and returns the host it was given.
                    // TestUrls overrides it to return its CDN base instead.
                    return host;
                }

                /// <summary>
                /// The cover URLs point at the image host given by OutsideUri. The shopping-cart
                /// and small variants both request Size=S.
                /// </summary>
                public string GetImageCoverForShoppingCartUrl(string isbn)
                {
                    // The cover builders differ only in the Size parameter, with S for the
                    // shopping-cart and small forms, M and L. None of them append client
                    // arguments.
                    return string.Format(OutsideUri("http://images.distributor.example/") + "cc2images/Image.aspx?SystemID=torvalix&IdentifierID=I&IdentifierValue={0}&Source=BT&Category=FC&Sequence=1&Size=S&NotFound=L", isbn);
                }

                public string GetImageCoverSmallUrl(string isbn)
                {
                    return string.Format(OutsideUri("http://images.distributor.example/") + "cc2images/Image.aspx?SystemID=torvalix&IdentifierID=I&IdentifierValue={0}&Source=BT&Category=FC&Sequence=1&Size=S&NotFound=L", isbn);
                }

                public string GetImageCoverMediumUrl(string isbn)
                {
                    return string.Format(OutsideUri("http://images.distributor.example/") + "cc2images/Image.aspx?SystemID=torvalix&IdentifierID=I&IdentifierValue={0}&Source=BT&Category=FC&Sequence=1&Size=M&NotFound=L", isbn);
                }

                public string GetImageCoverLargeUrl(string isbn)
                {
                   return string.Format(OutsideUri("http://images.distributor.example/") + "cc2images/Image.aspx?SystemID=torvalix&IdentifierID=I&IdentifierValue={0}&Source=BT&Category=FC&Sequence=1&Size=L&NotFound=L", isbn);
                }

                /// <summary>
                /// Accepts either an ISBN or another book key as the last path segment, on the CDN
                /// base.
                /// </summary>
                public string GetBookDataUrl(int storeId, string isbnOrBtKey)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.CDNBaseUri + string.Format("BookData.svc/load/{0}/{1}", storeId, isbnOrBtKey));
                }

                /// <summary>
                /// The page argument is used as start-index, so whether it counts pages or items
                /// depends on the service.
                /// </summary>
                public string GetGutenbergFreeBooksUrl(int pageSize, int page, string searchTerm)
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.BaseUri + string.Format("GutenbergFreeBooks.svc/get?max-results={0}&start-index={1}&q={2}", 
                                                                                                    pageSize, page, searchTerm));
                }

                public string GetContentCafeUrl(string isbn)
                {
                    return OutsideUri("http://contentcafe.distributor.example/") + "ContentCafe/ContentCafe.asmx/Single?userID=<CONTENT_CAFE_USER_ID>&password=<CONTENT_CAFE_PASSWORD>&content=ProductBrief&key=" + isbn;
                }

                /// <summary>
                /// Uses the services base, not the CDN, like the other Store, Ad and Recommendation
                /// calls.
                /// </summary>
                public string GetStoreProcessRawXmlRequestUrl()
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.BaseUri + "Store.svc/processxml");
                }

                public string GetEnvironmentUrl()
                {
                    return ClientDetails.AppendQueryArgumentsIntoUrl(this.BaseUri + "MirevexServicesEnvironment.svc/get");
                }

                /// <summary>
                /// Cache for GetEnvironment, held per UrlSet. It is set only after a successful
                /// download and parse.
                /// </summary>
                private MirevexServicesEnvironmentInfo envInfo = null;
                public MirevexServicesEnvironmentInfo GetEnvironment()
                {
                    // When a download or parse fails, envInfo stays null, so the next call tries
                    // again. Every call until the first success makes a blocking network request.
                    if (envInfo == null)
                    {
                        // The web client is disposed when the block ends, whether the download
                        // succeeds or throws.
                        using (var client = new MirevexWebClient())
                        {
                            try
                            {
                                var environmentUri = this.GetEnvironmentUrl();
                                var environmentXml = client.DownloadString(new Uri(environmentUri));
                                StringReader xmlBufferFromServer = new StringReader(environmentXml);
                                XmlSerializer xmlSerializerFromServer = new XmlSerializer(typeof(MirevexServicesEnvironmentInfo));
                                // These reader settings make the parser throw on any DTD and
                                // resolve no external references. Such a failure lands in the
                                // catch below and leaves envInfo null.
                                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                                using (var xmlReader = XmlReader.Create(xmlBufferFromServer, readerSettings))
                                {
                                    envInfo = (MirevexServicesEnvironmentInfo)xmlSerializerFromServer.Deserialize(xmlReader);
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore exceptions which most likely represent older services machines
                            }
                        }
                    }
                    // Returns null when no attempt has succeeded yet.
                    return envInfo;
                }
            }

            /// <summary>
            /// The XmlRoot name and namespace must match the server's root element exactly, or
            /// Deserialize throws. GetEnvironment then swallows that and returns null.
            /// </summary>
            [Serializable()]
            [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2011/11/MirevexServices")]
            [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.datacontract.org/2011/11/MirevexServices", IsNullable = false, ElementName = "MirevexServicesEnvironmentInfo")]
            public class MirevexServicesEnvironmentInfo
            {

                public string BaseUri
                {
                    get;
                    set;
                }

                public System.DateTime LastUpdatedAtUtc
                {
                    get;
                    set;
                }

                /// <summary>
                /// Filled from a child element during deserialization. It stays null when the
                /// server response omits it.
                /// </summary>
                public Platform.MirevexServicesUrlSet.BTEnvironmentInfo BTEnvironment
                {
                    get;
                    set;
                }
            }

            [Serializable()]
            [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2011/11/MirevexServices")]
            [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://schemas.datacontract.org/2011/11/MirevexServices", IsNullable = false, ElementName = "BTEnvironmentInfo")]
            public class BTEnvironmentInfo
            {

                public string Name
                {
                    get;
                    set;
                }

                public string Url
                {
                    get;
                    set;
                }
            }

            /// <summary>
            /// Fixed production hosts. ProductionUrls falls back to these when the config keys are
            /// empty.
            /// </summary>
            public class BTProductionUrls : UrlSet
            {
                public override string BaseUri
                {
                    get
                    {
                        return PROD_MIREVEX_SERVICES_URI;
                    }
                }

                public override string CDNBaseUri
                {
                    get
                    {
                        return PROD_MIREVEX_CDN_URI;
                    }
                }
            }

            /// <summary>
            /// Services on the local machine, with cover and catalog content still read from the
            /// production CDN.
            /// </summary>
            public class DebugUrls : UrlSet
            {
                public override string BaseUri
                {
                    get
                    {
                        return DEBUG_MIREVEX_SERVICES_URI;
                    }
                }

                public override string CDNBaseUri
                {
                    get
                    {
                        return PROD_MIREVEX_CDN_URI;
                    }
                }
            }

            /// <summary>
            /// Both hosts are the dev ones, so the dev-only routes in the browse builders apply to
            /// this set.
            /// </summary>
            public class DevUrls : UrlSet
            {
                public override string BaseUri
                {
                    get
                    {
                        return DEV_MIREVEX_SERVICES_URI;
                    }
                }

                public override string CDNBaseUri
                {
                    get
                    {
                        return DEV_MIREVEX_CDN_URI;
                    }
                }
            }

            /// <summary>
            /// Both bases are read from config on each access and are null when the keys are
            /// missing. Unlike ProductionUrls, there is no fallback.
            /// </summary>
            public class TestUrls : UrlSet
            {
                public override string BaseUri
                {
                    get
                    {
                        return ConfigurationManager.AppSettings["TestMirevexServicesDomain"];
                    }
                }

                public override string CDNBaseUri
                {
                    get
                    {
                        return ConfigurationManager.AppSettings["TestMirevexServicesCDN"];
                    }
                }

                /// <summary>
                /// Sends cover and content requests to the test CDN base in place of the outside
                /// host. The path after the host is kept. Example: the image path is appended to
                /// the test CDN base.
                /// </summary>
                protected override string OutsideUri(string host)
                {
                    return this.CDNBaseUri;
                }
            }

            /// <summary>
            /// Config keys may override the production hosts. An empty or missing key falls back to
            /// the fixed BTProduction values, read on every access.
            /// </summary>
            public class ProductionUrls : UrlSet
            {
                public override string BaseUri
                {
                    get
                    {
                        var prod = ConfigurationManager.AppSettings["ProductionMirevexServicesDomain"];
                        if (string.IsNullOrEmpty(prod))
                        {
                            // A new BTProductionUrls is allocated only to read its constant. Its
                            // lazy ClientDetails is never touched, so this does not read user
                            // settings.
                            prod = new BTProductionUrls().BaseUri;
                        }
                        return prod;
                    }
                }

                public override string CDNBaseUri
                {
                    get
                    {
                        var prod = ConfigurationManager.AppSettings["ProductionMirevexServicesCDN"];
                        if (string.IsNullOrEmpty(prod))
                        {
                            prod = new BTProductionUrls().CDNBaseUri;
                        }
                        return prod;
                    }
                }

                /// <summary>
                /// Static, so the result is computed once per process and shared by all
                /// ProductionUrls instances.
                /// </summary>
                private static bool? useAsia = null;

                /// <summary>
                /// True when the local UTC offset is closer, around the 24-hour clock, to +7 than
                /// to -7. Ties go to false. Example: at UTC+8, Asia is 1 h away and the Pacific 9
                /// h, so the result is true. At UTC+0, both are 7 h away, so it is false.
                /// </summary>
                private bool UseAsia
                {
                    get
                    {
                        if (!useAsia.HasValue)
                        {
                            const int US_PST_UTC_OFFSET_IN_HOURS = -7;
                            const int SOUTHEAST_ASIA_UTC_OFFSET_IN_HOURS = 7;

                            var tsPST = TimeSpan.FromHours(US_PST_UTC_OFFSET_IN_HOURS);
                            var tsSEAsia = TimeSpan.FromHours(SOUTHEAST_ASIA_UTC_OFFSET_IN_HOURS);
                            var tzInfo = System.TimeZone.CurrentTimeZone;
                            // The offset is taken for the current moment, so daylight saving at
                            // the time of the first call is included and then frozen in the static
                            // cache.
                            var tsUtcOffset = tzInfo.GetUtcOffset(DateTime.Now);

                            TimeZoneDeltas pstDelta = new TimeZoneDeltas(tsUtcOffset, tsPST);
                            TimeZoneDeltas asiaDelta = new TimeZoneDeltas(tsUtcOffset, tsSEAsia);

                            useAsia = asiaDelta.MinimumDelta < pstDelta.MinimumDelta;
                        }
                        return useAsia.Value;
                    }
                }

                /// <summary>
                /// Distance between two UTC offsets measured both ways around a 24-hour circle. In
                /// both branches the two distances sum to exactly 24 hours and each falls in 0 to
                /// 24 hours.
                /// </summary>
                private class TimeZoneDeltas
                {
                    public TimeSpan GoLeftDelta { get; private set; }
                    public TimeSpan GoRightDelta { get; private set; }

                    /// <summary>
                    /// The shorter way around. Example: local -7 against target +7 gives left 10 h
                    /// and right 14 h, so the result is 10 h.
                    /// </summary>
                    public TimeSpan MinimumDelta
                    {
                        get
                        {
                            if (this.GoLeftDelta < this.GoRightDelta)
                            {
                                return this.GoLeftDelta;
                            }
                            return this.GoRightDelta;
                        }
                    }

                    /// <summary>
                    /// The first argument is the local offset and the second the target zone's
                    /// offset. Equal offsets take the else branch, giving left 24 h and right 0, so
                    /// the minimum is 0.
                    /// </summary>
                    public TimeZoneDeltas(TimeSpan tsOffsetFromUtc, TimeSpan tsTimeZoneOffsetFromUtc)
                    {
                        if (tsOffsetFromUtc > tsTimeZoneOffsetFromUtc) // e.g. PST = -8 UTC, Seattle = -7 UTC
                        {
                            this.GoLeftDelta = tsOffsetFromUtc - tsTimeZoneOffsetFromUtc;
                            // Example: local +8 and target -7 give left 15 h and right 24 - 8 - 7
                            // = 9 h.
                            this.GoRightDelta = TimeSpan.FromHours(24) - tsOffsetFromUtc + tsTimeZoneOffsetFromUtc;
                        }
                        else // e.g. PST = -8 UTC, ManilaPhilippines = +8 UTC
                        {
                            // Example: local -7 and target +7 give left -7 + 24 - 7 = 10 h and
                            // right 7 + 7 = 14 h.
                            this.GoLeftDelta = tsOffsetFromUtc + TimeSpan.FromHours(24) - tsTimeZoneOffsetFromUtc;
                            this.GoRightDelta = tsTimeZoneOffsetFromUtc - tsOffsetFromUtc;
                        }
                    }
                }
            }

            /// <summary>
            /// Both hosts are the local proxy on port 1972. The GoodReads ports declared in
            /// MirevexServicesUrlSet are separate from this one.
            /// </summary>
            public class MirevexServicesProxyUrls : UrlSet
            {
                /// <summary>
                /// Only EnvironmentUrls returns this set, and only when the useMirevexServicesProxy
                /// setting parses as true.
                /// </summary>
                public override string BaseUri
                {
                    get
                    {
                        return "http://localhost:1972/";
                    }
                }

                public override string CDNBaseUri
                {
                    get
                    {
                        return "http://localhost:1972/";
                    }
                }
            }
        }
    }
}
