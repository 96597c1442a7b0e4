/*
 * Holds the application's RoutedCommand instances as shared static fields, each named after its
 * field and owned by the Commands type, so views and controls can refer to the same objects in
 * bindings. Commands built with an InputGestureCollection carry default key gestures that WPF
 * checks while routing key input from the focused element, so those keys run the command wherever
 * a CommandBinding for it is found. Commands without gestures run only through a command source,
 * an explicit Execute call or an InputBinding added elsewhere.
 */
using System.Windows.Input;

namespace TORVALIX.Windows
{
    public static class Commands
    {
        /// <summary>
        /// Ctrl+O opens, the usual open shortcut.
        /// </summary>
        public static readonly RoutedCommand Open =
            new RoutedCommand("Open", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.O, ModifierKeys.Control) });

        /// <summary>
        /// Print, ChangePassword and EditAccount have no key gesture of their own.
        /// </summary>
        public static readonly RoutedCommand Print = new RoutedCommand("Print", typeof (Commands));

        public static readonly RoutedCommand ChangePassword = new RoutedCommand("ChangePassword", typeof (Commands));

        public static readonly RoutedCommand EditAccount = new RoutedCommand("EditAccount", typeof (Commands));

        /// <summary>
        /// Alt with the top-row digit keys switches views: Alt+0 settings, Alt+1 library, Alt+2
        /// store; Key.D0 is the main-keyboard digit, not the numeric keypad.
        /// </summary>
        public static readonly RoutedCommand GoToSettingsView =
            new RoutedCommand("GoToSettingsView", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.D0, ModifierKeys.Alt) });

        public static readonly RoutedCommand GoToLibraryView =
            new RoutedCommand("GoToLibraryView", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.D1, ModifierKeys.Alt) });

        public static readonly RoutedCommand GoToStoreView =
            new RoutedCommand("GoToStoreView", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.D2, ModifierKeys.Alt) });

        public static readonly RoutedCommand About = new RoutedCommand("About", typeof (Commands));

        public static readonly RoutedCommand CloseBook = new RoutedCommand("CloseBook", typeof (Commands));

        public static readonly RoutedCommand Info =
            new RoutedCommand("Info", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.I, ModifierKeys.Control) });

        public static readonly RoutedCommand Search =
            new RoutedCommand("Search", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.E, ModifierKeys.Control) });

        public static readonly RoutedCommand Find =
            new RoutedCommand("Find", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.F, ModifierKeys.Control) });

        /// <summary>
        /// Alt+Left and Alt+Right move back and forward through navigation history.
        /// </summary>
        public static readonly RoutedCommand NavigateBack =
            new RoutedCommand("NavigateBack", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.Left, ModifierKeys.Alt) });

        public static readonly RoutedCommand NavigateForward =
            new RoutedCommand("NavigateForward", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.Right, ModifierKeys.Alt) });

        /// <summary>
        /// Ctrl+L toggles signing in or out with one command.
        /// </summary>
        public static readonly RoutedCommand SignInOut =
            new RoutedCommand("SignInOut", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.L, ModifierKeys.Control) });

        /// <summary>
        /// Book actions other than buying have no default gesture.
        /// </summary>
        public static readonly RoutedCommand DownloadOrReadBook =
            new RoutedCommand("DownloadOrReadBook", typeof (Commands));

        public static readonly RoutedCommand CancelDownloadBook =
            new RoutedCommand("CancelDownloadBook", typeof (Commands));

        public static readonly RoutedCommand LikeBook = new RoutedCommand("LikeBook", typeof (Commands));

        public static readonly RoutedCommand RecommendBook = new RoutedCommand("RecommendBook", typeof (Commands));

        /// <summary>
        /// Ctrl+B buys the current book.
        /// </summary>
        public static readonly RoutedCommand BuyBook = new RoutedCommand("BuyBook",
                                                                         typeof (Commands),
                                                                         new InputGestureCollection
                                                                             {
                                                                                 new KeyGesture(Key.B,
                                                                                                ModifierKeys.Control)
                                                                             });

        /// <summary>
        /// Ctrl+P toggles play and pause, so printing has no Ctrl+P gesture here.
        /// </summary>
        public static readonly RoutedCommand TogglePlayPause =
            new RoutedCommand("TogglePlayPause", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.P, ModifierKeys.Control) });

        public static readonly RoutedCommand ShowTableOfContents =
            new RoutedCommand("ShowTableOfContents", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control) });

        /// <summary>
        /// Ctrl+C is the same gesture as the built-in ApplicationCommands.Copy, so both can respond
        /// to it.
        /// </summary>
        public static readonly RoutedCommand CopySelectedText =
            new RoutedCommand("CopySelectedText", typeof (Commands),
                              new InputGestureCollection { new KeyGesture(Key.C, ModifierKeys.Control) });

        /// <summary>
        /// Window commands carry no gestures and rely on bound buttons or code to run.
        /// </summary>
        public static readonly RoutedCommand MinimizeApplication =
            new RoutedCommand("MinimizeApplication", typeof (Commands));

        public static readonly RoutedCommand MaximizeApplication =
            new RoutedCommand("MaximizeApplication", typeof (Commands));

        public static readonly RoutedCommand CloseApplication = new RoutedCommand("CloseApplication", typeof (Commands));

        public static readonly RoutedCommand ToggleTextSelectionMode =
            new RoutedCommand("ToggleTextSelectionMode", typeof (Commands));
    }
}
