using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Windows.Input;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    /// <summary>
    /// View model for the share button.
    /// </summary>
    public class ShareButtonViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShareButtonViewModel" /> class.
        /// </summary>
        public ShareButtonViewModel()
        {
        }

        /// <summary>
        /// Enum to mark the sharing states
        /// </summary>
        private enum SharingStates
        {
            /// <summary>
            /// NotifyStateChanged receives these members to select the share button's state.
            /// </summary>
            NotSharing,
            Sharing
        }

        /// <summary>
        /// Gets the share command.
        /// </summary>
        /// <value>The share command.</value>
        public ICommand ShareCommand
        {
            get
            {
                // The Sharing state is entered here and left only through MouseLeaveCommand.
                // Nothing else in this class resets it.
                return new RelayCommand((param) =>
                {
                    NotifyStateChanged(SharingStates.Sharing, true);
                });
            }
        }

        /// <summary>
        /// Gets the mouse leave command.
        /// </summary>
        /// <value>The mouse leave command.</value>
        public ICommand MouseLeaveCommand
        {
            get
            {
                // A new command instance is returned on every read of the property.
                return new RelayCommand((param) =>
                {
                    NotifyStateChanged(SharingStates.NotSharing, true);
                });
            }
        }
    }
}
