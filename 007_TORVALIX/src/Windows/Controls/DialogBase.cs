using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// Base of the application's dialog windows: owned by the main window, focus set through
    /// SetInitialFocus once loaded, and closed with a fade unless closed fast.
    /// </summary>
    public class DialogBase : Window
    {
        /// <summary>
        /// Owned by the main window when there is one other than this dialog.
        /// </summary>
        public DialogBase()
        {
            if (Application.Current != null && Application.Current.MainWindow != null &&
                Application.Current.MainWindow != this && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            Loaded += (s, e) => SetInitialFocus();
        }

        /// <summary>
        /// Moves the keyboard focus to the dialog's first control; true when it got the focus. The
        /// dialog itself takes it unless a dialog names another control.
        /// </summary>
        public virtual bool SetInitialFocus()
        {
            return Focus();
        }

        /// <summary>
        /// Closes the dialog at once when fast, otherwise after fading it out.
        /// </summary>
        public void Close(bool fast)
        {
            if (fast)
            {
                Close();
                return;
            }

            var fade = new DoubleAnimation(0, TimeSpan.FromMilliseconds(200));
            fade.Completed += (s, e) => Close();
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
