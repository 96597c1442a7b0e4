using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVALIX.Configuration;
using TORVALIX.MEF;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;

namespace TORVALIX
{
    /// <summary>
    /// The main window: hosts the main view and the regions (main, overlay, tour, modal), binds
    /// the global key commands, and keeps its size and place in the user settings.
    /// </summary>
    public partial class MainWindow : Window, IMirevexMainWindow
    {
        #region Fields

        private bool _isUsingSingleScreen = true;

        #endregion

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
            RestoreWindowSize(false);

            CommandBindings.Add(new CommandBinding(Commands.MinimizeApplication, (s, e) => WindowState = WindowState.Minimized));
            CommandBindings.Add(new CommandBinding(Commands.MaximizeApplication, (s, e) =>
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized));
            CommandBindings.Add(new CommandBinding(Commands.CloseApplication, (s, e) => Close()));

            // The key command manager imports the main window and binds the shortcuts to it.
            MefBootstrapper.RegisterInstance<Window>(this);
            MefBootstrapper.Resolve(typeof(KeyCommandManager));

            Loaded += OnLoaded;
            SizeChanged += (s, e) => ApplicationModel.Current.Orientation =
                ActualHeight > ActualWidth ? Orientation.Vertical : Orientation.Horizontal;
        }

        #endregion

        #region IMirevexMainWindow

        /// <summary>
        /// Shows an error message with an OK button.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            ShowErrorMessage(message, MessageDialogButtons.Ok);
        }

        /// <summary>
        /// Shows an error message with the given buttons and returns the one chosen.
        /// </summary>
        public MessageDialogResult ShowErrorMessage(string message, MessageDialogButtons buttons)
        {
            return new MessageDialog().ShowDialog(message, buttons);
        }

        /// <summary>
        /// Called after a screen switch: on a single screen the saved size and place come back;
        /// a dual-screen switch keeps the size it set.
        /// </summary>
        public void RestoreWindowSize(bool dualScreen)
        {
            _isUsingSingleScreen = !dualScreen;
            if (Platform.Instance.SupportsDualScreen)
            {
                return;
            }

            Rect position = UserSettings.Instance.WindowPosition;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = position.X;
            Top = position.Y;
            Width = position.Width;
            Height = position.Height;
            WindowState = UserSettings.Instance.WindowState == WindowState.Minimized ? WindowState.Normal : UserSettings.Instance.WindowState;
        }

        /// <summary>
        /// False while the window spans both screens of a dual-screen device.
        /// </summary>
        public bool IsUsingSingleScreen()
        {
            return _isUsingSingleScreen;
        }

        /// <summary>
        /// Opens the edition's update page when the user asks for it.
        /// </summary>
        public void CheckForUpdates(bool userInitiated)
        {
            string url = Platform.Instance.UpdateUrl;
            if (userInitiated && !String.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }

        /// <summary>
        /// Follows a screen rotation.
        /// </summary>
        public void SetScreenLayout()
        {
            DualScreenSwitchHelper.UpdateScreenLayout();
        }

        #endregion

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DualScreenSwitchHelper.SetInitialScreenLayout();

            // The licence terms must be accepted once; declining closes the application.
            if (Platform.Instance.LoadEULAWindow && !UserSettings.Instance.EULAAccepted)
            {
                EULA.ShowEULA();
            }
        }

        /// <summary>
        /// Keeps the size and place for the next start; the settings are saved at exit.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel && !Platform.Instance.SupportsDualScreen && !RestoreBounds.IsEmpty)
            {
                UserSettings.Instance.WindowState = WindowState;
                UserSettings.Instance.WindowPosition = RestoreBounds;
            }
        }

        #endregion
    }
}
