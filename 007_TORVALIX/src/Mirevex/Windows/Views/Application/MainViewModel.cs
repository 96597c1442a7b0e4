/*
 * Controls the main window shell. At construction it reads the process command line for a launch
 * tag and a book to open, and keeps handling command lines forwarded through SingleInstance.
 * Initialize picks the first view: the library after a short delay with LoginAsync started when
 * credentials exist, otherwise the get started view. It then subscribes to header, sizing and
 * navigation changes and sends the matching visual states. With a single-border theme it sets the
 * window style, and on Aero it also installs a WindowChrome and clips the window, re-clipping on
 * every resize or window state change. Release undoes the subscriptions made in Initialize.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Shell;

using TORVALIX;
using TORVALIX.Navigation;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Mirevex.Windows.Views.Reading;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views.Application;
using TORVALIX.Models;

namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public class MainViewModel : TORVALIX.Windows.Views.Application.MainViewModel
    {
        enum MainHeaderStates
        {
            ShowHeader,
            HideHeader
        }

        enum ViewSizes { FullSize, DedicatedHeader }

        /// <summary>
        /// Computed on every read: true only for Win32NT with major version 6 and DWM composition
        /// enabled. A major version of 10, for example, gives false even when composition is
        /// enabled.
        /// </summary>
        public bool IsCurrentThemeAero
        {
            get
            {
                OperatingSystem OSInfo = System.Environment.OSVersion;

                if (OSInfo.Platform == PlatformID.Win32NT &&
                    OSInfo.Version.Major == 6 &&
                    TORVALIX.Windows.WinScreenApi.DwmIsCompositionEnabled())
                    return true;
                else
                    return false;
            }
            
        }

        /// <summary>
        /// The 7-pixel margin on each side matches the 7-pixel inset of the clip rectangle that
        /// InvalidateWindowChrome builds when Aero is in use.
        /// </summary>
        public Thickness ContentMargin
        {
            get
            {
                if (IsCurrentThemeAero)
                    return new Thickness(7);

                return new Thickness(0);
            }
        }

        public static TORVALIX.Windows.Views.CollectionViewType ViewType { get; set; }

        /// <summary>
        /// Command line handling happens at construction, before Initialize, so a book requested at
        /// launch is scheduled (5 s later) independently of the first-view navigation.
        /// </summary>
        public MainViewModel()
        {
            ProcessCommandLine();
        }

        public override void Initialize()
        {
            base.Initialize();

            // With stored credentials, the library state is set at once, navigation to the library
            // waits 0.6 s, and LoginAsync is started without waiting for it.
            if (AuthenticationModel.Current.HasCredentials)
            {
                NotifyStateChanged("LibraryView", false);

                AnimationHelper.Delay(TimeSpan.FromSeconds(0.6), delegate
                {
                    ApplicationModel.Current.Navigation.Navigate(new NavigationItem<LibraryView>());
                });

                AuthenticationModel.Current.LoginAsync();
            }
            else
            {
                // Without credentials the get started view is opened immediately, before the
                // Navigating handler below is attached; the CurrentItem check further down sends
                // its visual state.
                ApplicationModel.Current.Navigation.Navigate(new NavigationItem<GetStartedView>());
            }

            ApplicationModel.Current.HideMainHeaderChanged += OnHideMainHeaderChanged;
            ApplicationModel.Current.ViewSizesToApplicationChanged += OnViewSizesToApplicationChanged;
            ApplicationModel.Current.Navigation.Navigating += OnNavigating;
            InvalidateHideMainHeader();
            InvalidateViewSizesToApplication();

            if (ApplicationModel.Current.Navigation.CurrentItem != null)
            {
                InvalidateViewVisualState(ApplicationModel.Current.Navigation.CurrentItem.Type);
            }

            // Only single-border themes change the window. On Aero the style change is queued
            // through Execute.EndOfMessageLoop after the chrome and clip are applied; without Aero
            // it is set directly.
            if (ApplicationModel.Current.Theme.CurrentTheme.IsSingleBorderWindowStyle)
            {
                if (IsCurrentThemeAero)
                {
                    Window window = System.Windows.Application.Current.MainWindow;
                    window.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
                    window.StateChanged += new EventHandler(OnStateChanged);

                    // CaptionHeight 0 gives the chrome no caption area at the top.
                    _windowChrome = new WindowChrome
                    {
                        CaptionHeight = 0
                    };

                    WindowChrome.SetWindowChrome(window, _windowChrome);

                    InvalidateWindowChrome();
                    
                    Execute.EndOfMessageLoop(delegate
                    {
                        window.WindowStyle = WindowStyle.SingleBorderWindow;
                    });                    
                }
                else
                {
                    System.Windows.Application.Current.MainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                }
            }

            NotifyPropertyChanged(() => CurrentView);
        }

        public override void Release()
        {
            base.Release();

            ApplicationModel.Current.HideMainHeaderChanged -= OnHideMainHeaderChanged;
            ApplicationModel.Current.ViewSizesToApplicationChanged -= OnViewSizesToApplicationChanged;
            ApplicationModel.Current.Navigation.Navigating -= OnNavigating;

            // The handlers are removed using new delegate instances, which works because delegates
            // compare equal by target and method. When they were never added (no Aero or no
            // single-border theme), the removal does nothing.
            Window window = System.Windows.Application.Current.MainWindow;
            window.SizeChanged -= new SizeChangedEventHandler(OnSizeChanged);
            window.StateChanged -= new EventHandler(OnStateChanged);
        }

        private void OnNavigating(object sender, NavigationEventArgs e)
        {
            InvalidateViewVisualState(e.Item.Type);
        }

        private void OnHideMainHeaderChanged(object sender, EventArgs e)
        {
            InvalidateHideMainHeader();
        }

        private void OnViewSizesToApplicationChanged(object sender, EventArgs e)
        {
            InvalidateViewSizesToApplication();
        }

        private void InvalidateHideMainHeader()
        {
            if (ApplicationModel.Current.HideMainHeader)
            {
                NotifyStateChanged(MainHeaderStates.HideHeader);
            }
            else
            {
                NotifyStateChanged(MainHeaderStates.ShowHeader);
            }
        }

        private void ProcessCommandLine()
        {
            // GetDesktopLaunchTag removes entries only from its own list copy, so the full array
            // reaches OpenBookFromCommandLineArgs, which skips arguments that begin with '-'.
            string[] argsArray = Environment.GetCommandLineArgs();
            GetDesktopLaunchTag(argsArray);
            OpenBookFromCommandLineArgs(argsArray, false);
            // Command lines forwarded later to the running instance open their book with no delay.
            TORVALIX.Windows.SingleInstance.ReceivedCommandLine += (s,  e) => OpenBookFromCommandLineArgs(e.args, true);
        }
        private void OpenBookFromCommandLineArgs(string[] args, bool isApplicationRunning)
        {
            // Starts at index 1, skipping the program path that Environment.GetCommandLineArgs
            // puts first. Only the first argument that does not start with '-' and has at least 7
            // characters is tried as an ISBN; if no library book matches, the loop stops without
            // trying later arguments. Example: [app, -lt:x, abc, abcdefghij] skips -lt:x and abc
            // and looks up abcdefghij.
            for (int i = 1; i < args.Length; ++i)
            {
                if (args[i][0] != '-')
                {
                    if (args[i].Length >= 7)
                    {
                        var book = LibraryModel.Instance.Books.Where(b => b.Isbn == args[i]).FirstOrDefault();
                        if (book == null)
                        {
                            break;
                        }
                        // 5 s when opened at startup, no delay when the application is already
                        // running.
                        var startReadingDelayTime = isApplicationRunning ? TimeSpan.Zero : TimeSpan.FromSeconds(5);
                        AnimationHelper.Delay(startReadingDelayTime, delegate
                        {
                            ApplicationModel.Current.Navigation.Navigate(new NavigationItem<ReadingView>(book));
                        });
                        break;
                    }
                }
            }            
        }
        private void GetDesktopLaunchTag(string[] argsArray)
        {
            System.Collections.Generic.List<string> argsList = 
                new System.Collections.Generic.List<string>(argsArray);

            // Every argument containing -lt: sets LaunchTag to its text after the first four
            // characters, so -lt:desktop gives desktop; with several such arguments the last one
            // wins. The i-- after RemoveAt keeps the index on the element that moved into position
            // i.
            for (int i = 0; i < argsList.Count; i++ )
            {
                if (argsList[i].Contains("-lt:"))
                {
                    (System.Windows.Application.Current as TORVALIX.Windows.Controls.IMirevexApplication).LaunchTag =
                        argsList[i].Substring(4);
                    argsList.RemoveAt(i);
                    i--;
                }
            }
        }
        private void InvalidateViewSizesToApplication()
        {
            // True sends FullSize and false sends DedicatedHeader.
            if (ApplicationModel.Current.ViewSizesToApplication)
            {
                NotifyStateChanged(ViewSizes.FullSize);
            }
            else
            {
                NotifyStateChanged(ViewSizes.DedicatedHeader);
            }
        }

        private void InvalidateWindowChrome()
        {
            if (_windowChrome != null)
            {
                Window window = System.Windows.Application.Current.MainWindow;

                // Geometry1 is the window inset by 7 on each side. Exclude keeps only the part of
                // it not covered by Geometry2, the 103-wide control-box rectangle. Example for a
                // normal 1000-wide window: Geometry2 starts at x 890 (1000 - 103 - 7), y -5, and
                // is 25 high; when maximized it starts at x 886 and is 31 high.
                var geometry = new System.Windows.Media.CombinedGeometry
                {
                    // Let's mask everything outside of the window
                    GeometryCombineMode = System.Windows.Media.GeometryCombineMode.Exclude,
                    Geometry1 = new System.Windows.Media.RectangleGeometry(new Rect(7, 7, window.ActualWidth - 14, window.ActualHeight - 14), 0, 0)
                };

                // The control box region clip is a bit different based upon the window state
                if (window.WindowState == WindowState.Maximized)                
                {
                    geometry.Geometry2 = new System.Windows.Media.RectangleGeometry(new Rect(window.ActualWidth - 103 - 11, -5, 103, 31), 3, 3);
                }
                else
                {
                    geometry.Geometry2 = new System.Windows.Media.RectangleGeometry(new Rect(window.ActualWidth - 103 - 7, -5, 103, 25), 3, 3);
                }

                // Each call builds a new geometry from the current ActualWidth and ActualHeight,
                // which is why both the size and state handlers call this method.
                window.Clip = geometry;

                window.InvalidateVisual();
            }
        }

        private void InvalidateViewVisualState(Type current)
        {
            // Sends the view type's name as the state, so typeof(LibraryView) gives LibraryView.
            String currentState = current.Name.ToString();                    
            NotifyStateChanged(currentState);
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            InvalidateWindowChrome();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateWindowChrome();
        }

        WindowChrome _windowChrome;
    }
}
