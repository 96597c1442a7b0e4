using System;
using System.Windows.Input;
using TORVALIX.Navigation;

namespace TORVALIX.Windows.Views.Shared
{
    /// <summary>
    /// The modal dialog host: navigates its own history of views shown over the application.
    /// </summary>
    public interface IDialogViewModel
    {
        /// <summary>
        /// Raised when the dialog has closed.
        /// </summary>
        event EventHandler Closing;

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        ICommand CloseCommand { get; }

        /// <summary>
        /// The view shown in the dialog, or null when it is closed.
        /// </summary>
        IApplicationView CurrentView { get; set; }

        /// <summary>
        /// Opens the dialog if needed and shows the item's view in it.
        /// </summary>
        void Navigate(INavigationItem navItem);

        /// <summary>
        /// Goes back one view, or closes the dialog on its first view.
        /// </summary>
        void NavigateBackOrClose();
    }
}
