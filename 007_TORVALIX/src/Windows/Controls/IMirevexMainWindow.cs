namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// What the main window offers to views and helpers through Application.Current.MainWindow.
    /// </summary>
    public interface IMirevexMainWindow
    {
        /// <summary>
        /// Shows an error message with an OK button.
        /// </summary>
        void ShowErrorMessage(string message);

        /// <summary>
        /// Shows an error message with the given buttons and returns the button chosen.
        /// </summary>
        MessageDialogResult ShowErrorMessage(string message, MessageDialogButtons buttons);

        /// <summary>
        /// Fits the window's content to its size after a screen switch; dualScreen is true when the
        /// window spans both screens.
        /// </summary>
        void RestoreWindowSize(bool dualScreen);

        /// <summary>
        /// True when the window is laid out on one screen of a dual-screen device.
        /// </summary>
        bool IsUsingSingleScreen();

        /// <summary>
        /// Looks for a newer version at the platform's update address; userInitiated is true when
        /// the user asked for the check.
        /// </summary>
        void CheckForUpdates(bool userInitiated);

        /// <summary>
        /// Applies the screen layout chosen in the settings.
        /// </summary>
        void SetScreenLayout();
    }
}
