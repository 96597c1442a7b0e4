/*
 * Bootstraps the WPF application. The static constructor fills a service container and installs it
 * as the common service locator, sets the platform, and hooks assembly resolution, all before any
 * App instance exists. The instance constructor shows a splash screen, decides between production
 * and test services, and initializes settings. It then wires Startup to close the splash and Exit
 * to restore the taskbar and release the application model. Setup is called separately to register
 * a resource type and initialize the model.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using TORVALIX.Windows;
using TORVALIX.Windows.Views;
using Microsoft.Practices.Prism.Regions;
using TORVALIX.Windows.Controls;
using TORVALIX.Globalization;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Diagnostics;

namespace TORVALIX
{
    public partial class App : Application, IMirevexApplication
    {
        #region Fields

        public enum EnvironmentOverride
        {
            /// <summary>
            /// Defer to the ApplicationSettings environment value.
            /// </summary>
            Normal,
            /// <summary>
            /// Force the Test version of the environment, regardless of ApplicationSettings value.
            /// </summary>
            Test,                       
            /// <summary>
            /// Force the Production value of the environment, regardless of ApplicationSettings value.
            /// </summary>
            Production                  
        }

        public static bool SupportsWin7Features = false;
        public static bool GotFatalException = false;
        public static bool? nbDontShutDown = null;
        private static int uncaughtExceptionCount = 0;
        #endregion

        #region Properties

        public string LaunchTag { get; set; }

        public bool IsUsingProduction { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once, before the first use of App, so every registration below is in place before
        /// the instance constructor or any key handler resolves services.
        /// </summary>
        static App()
        {
           
            // Lookups through ServiceLocator.Current reach these registrations only after the
            // SetLocatorProvider call further down.
            CuttingEdge.ServiceLocation.SimpleServiceLocator container = new CuttingEdge.ServiceLocation.SimpleServiceLocator();

            //Register Prism Keyed IRegionManager
            container.Register<IRegionManager>(() => new Microsoft.Practices.Prism.Regions.RegionManager());

            //MEF instance to find other assemblies.
            MEF.MefBootstrapper.Initialize();
            
            //Register Prism messengers
            container.RegisterSingle<Messaging.IEventAggregator>((Messaging.IEventAggregator)MEF.MefBootstrapper.Resolve(typeof(Messaging.IEventAggregator)));

            // The event aggregator above is resolved from MEF, so MefBootstrapper.Initialize has
            // to run before that Resolve call. These two providers are single instances, whereas
            // the region manager is registered through a factory delegate.
            container.RegisterSingle<Data.Documents.Structure.DocumentStructureProvider>(new Data.Documents.Structure.DocumentStructureProvider());

            container.RegisterSingle<DocumentSourceProvider>(new DocumentSourceProvider());

            //Register our container back into the common service locator. 
            Microsoft.Practices.ServiceLocation.ServiceLocator.SetLocatorProvider(() => container);

            // Subscribed before SetPlatform so that a PlatformInitialized event raised during that
            // call reaches OnPlatformInitialized.
            TORVALIX.Configuration.Platform.PlatformInitialized += new EventHandler(OnPlatformInitialized);

            string platformName = "MBM";
            Configuration.Platform.SetPlatform(platformName);


            UpdateSupportsWin7Features();

            // Log assembly resolution errors
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        public App()
        {}

        /// <summary>
        /// Constructs the application. 
        /// </summary>
        /// <param name="environmentOverride"></param>
        public App(EnvironmentOverride environmentOverride) : this()
        {
            IsUsingProduction = true;

            string language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // English UI cultures, and platforms whose name contains a specific marker, get the
            // platform's own splash file. Any other language, for example de from a de-DE culture,
            // gets SplashNoTagLine.png.
            string file = (language.StartsWith("en") || Configuration.Platform.Instance.Name.Contains("Toshiba")) ? Configuration.Platform.Instance.SplashScreenFileName : "SplashNoTagLine.png";
            SplashScreen splash = new SplashScreen("Images/" + file);
            // Passing false turns off auto-close, so the splash stays up until the Startup handler
            // closes it with a 300 ms fade.
            splash.Show(false);

            // With Normal, a missing Environment setting yields null, so Equals returns false and
            // production is used. Only a value equal to Test ignoring case, such as test, selects
            // the test services.
            if (environmentOverride == EnvironmentOverride.Normal)
            {
                // The "Environment" application setting: "Test" selects the test services.
                IsUsingProduction = !"Test".Equals(ConfigurationManager.AppSettings["Environment"], StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                switch(environmentOverride)
                {
                    case EnvironmentOverride.Production:
                        IsUsingProduction = true;
                        break;
                    case EnvironmentOverride.Test:
                        IsUsingProduction = false;
                        break;
                }
            }

            ApplicationModel.InitializeSettings();

            
            //Close the splash screen after everything is loaded. 
            this.Startup += (sender, e) => splash.Close(TimeSpan.FromMilliseconds(300));

            //Release resources for viewmodel.
            Exit += (s, e) => 
            {
                WinScreenApi.ShowTaskbar();
                ApplicationModel.Current.Release();
            };
        }

        public void Setup()
        {
            // The xpse resource type is registered before ApplicationModel.Current.Initialize
            // runs. Because this is not part of the constructor, the caller decides when the model
            // is initialized.
            Data.Documents.Resources.ResourceMgr.RegisterMirevex("xpse", false);
            ApplicationModel.Current.Initialize();
        }

        #endregion

        #region Public methods

        private static void OnPlatformInitialized(object sender, EventArgs e)
        {
            // Copies the platform's CustomName into the CUSTOMNAME replacement parameter of
            // Culture whenever PlatformInitialized fires.
            Culture.SetReplacementParameter("CUSTOMNAME", TORVALIX.Configuration.Platform.Instance.CustomName);
        }

        public void Alert(string message)
        {
            MessageDialog.Alert(message);
        }

        public void LoadResourceDictionaries()
        {}

        public static void UpdateSupportsWin7Features()
        {
            // True only for major version 6 or higher with a minor version above 0. For example,
            // 6.1 gives true and 6.0 gives false.
            SupportsWin7Features = Environment.OSVersion.Version.Major >= 6 && Environment.OSVersion.Version.Minor > 0;
        }


        
        #endregion

        #region Private methods

        public void ExceptionToConsole(Exception ex)
        {
        }

        private static string CreateExceptionText(string header, Exception ex)
        {
            // Produces the header, the outer message and stack trace, then one Caused by block per
            // inner exception with its type and stack trace but not its message. 2000 is only the
            // initial capacity.
            StringBuilder builder = new StringBuilder(2000);

            builder.AppendLine(header);
            builder.AppendLine(ex.Message + Environment.NewLine + ex.StackTrace);

            Exception inner = ex.InnerException;

            while (inner != null)
            {
                builder.AppendLine(Environment.NewLine + "Caused by: " + inner.GetType() + Environment.NewLine + inner.StackTrace);
                inner = inner.InnerException;
            }

            builder.AppendLine();

            string errorText = builder.ToString();

            return errorText;
        }

        private static void App_CloseDocument()
        {
            Application appCurrent = Application.Current;

            if (appCurrent != null && appCurrent.MainWindow != null)
            {
                Application.Current.Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Method for getting embedded resources from the exe/dll.
        /// </summary>
        /// <param name="sender">Specified as param in AppDomain method call.</param>
        /// <param name="args">Specified as param in AppDomain method call.</param>
        /// <returns>An assembly object</returns>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Returning null lets the runtime report the failed load as usual. This happens for a
            // name without a comma, or when no resource matches both by simple name and by full
            // name.
            string[] names = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();

            if (args.Name.Contains(","))
            {
                // The simple name is prefixed with "Torvalix.", so "Foo, Version=1.0..." looks for
                // a resource whose name up to its last dot is "Torvalix.Foo".
                string assemblyName = "Torvalix." + args.Name.Substring(0, args.Name.IndexOf(","));

                foreach (string name in names)
                {
                    // Strips the last extension from the resource name, so "Torvalix.Foo.dll"
                    // compares as "Torvalix.Foo".
                    string resourceAssemblyName = name.Substring(0, name.LastIndexOf('.'));

                    if (assemblyName == resourceAssemblyName)
                    {
                        try
                        {
                            // The whole resource is read into memory and loaded from bytes. Any
                            // exception is logged, and the loop moves on to the next resource
                            // name.
                            System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                            byte[] block = new byte[(int)stream.Length];
                            stream.Read(block, 0, (int)stream.Length);
                            System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(block);

                            // A simple-name match can be another version or culture, so the
                            // assembly is returned only when its full name equals the request. For
                            // example, Foo, Version=2.0 is not returned for a request for
                            // Version=1.0.
                            if (args.Name == assembly.GetName().FullName)
                            {
                                return assembly;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteToLog(ex);
                        }
                    }
                }
            }

            return null;
        }

        #endregion

       
    }
}
