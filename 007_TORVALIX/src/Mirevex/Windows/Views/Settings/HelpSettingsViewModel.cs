/*
 * Provides the help page's commands: checking for updates through the main window, opening the
 * localized contact page with Process.Start, toggling a new TourView into the TourRegion region,
 * and resetting the reading-tour flags. Each command property returns a new RelayCommand on every
 * read.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Configuration;
using TORVALIX.Globalization;
using TORVALIX.Net;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class HelpSettingsViewModel : ApplicationViewModel
    {
        public ICommand CheckUpdates
        {
            get
            {
                return new RelayCommand(delegate 
                {
                    // Without a connection the user gets an alert and the main window is never
                    // asked. Otherwise the main window must implement IMirevexMainWindow, or the
                    // as-cast leaves null.
                    if (!ConnectionHelper.IsConnected)
                    {
                        MessageDialog.Alert(LocalizationHelper.GetLocalizedStringResource("update_no_connection"));
                        return;
                    }

                    (System.Windows.Application.Current.MainWindow as IMirevexMainWindow).CheckForUpdates(true);
                });
            }
        }

        public ICommand Support
        {
            get
            {
                return new RelayCommand(delegate { Process.Start(Platform.LocalizeUrl(Platform.Instance.ContactUsUrl)); });
            }
        }

        public ICommand ShowAppTour
        {
            get
            {
                return new RelayCommand(delegate
                {
                    var tourRegion = RegionView.GetRegion(this, "TourRegion");
                    RegionView.ToggleView(this, new TourView(), tourRegion, false);
                });
            }
        }

        /// <summary>
        /// Show the reading tour popup dialog
        /// </summary>
        public ICommand ShowReadingTour
        {
            get
            {
                return new RelayCommand(delegate
                {
                    // Both flags are cleared, so the tour counts as not yet run for fixed and flow
                    // content; the alert only informs the user and does not start a tour.
                    UserSettings.Instance.HasReadingTourRunForFixed = false;
                    UserSettings.Instance.HasReadingTourRunForFlow = false;

                    MessageDialog.Alert(LocalizationHelper.GetLocalizedStringResource("help_settings_getting_started"),
                                        LocalizationHelper.GetLocalizedStringResource("help_settings_reading_tour"));
                });
            }
        }
    }
}
