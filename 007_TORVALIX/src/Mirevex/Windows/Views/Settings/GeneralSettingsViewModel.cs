/*
 * Backs the general settings page by reading and writing shared singletons: UserSettings for page
 * layout, transition and library options, UiState for master brightness and scale, and
 * LibraryHelper for the library folder. Layout and transition enums are shown as localized labels
 * through two dictionaries built in the constructor, and the setters map a chosen label back to
 * its enum. The brightness and scale setters also raise change notices for the matching
 * reset-button flags. Scale changes reach the screen only when the main window is asked to
 * relayout. Choosing a library folder goes through a WinForms folder dialog owned by the WPF main
 * window and starts a background library refresh.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.Models;
using TORVALIX.Win32;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using Forms = System.Windows.Forms;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class GeneralSettingsViewModel : ApplicationViewModel
    {
        /// <summary>
        /// These are the values the reset commands restore; each reset button shows whenever the
        /// current value differs from its default by any amount.
        /// </summary>
        private const double defaultBrightness = 120;
        private const double defaultScale = 1.0;

        public List<string> PageLayouts
        {
            get { return PageLayoutToStringKeys.Values.ToList(); }
        }

        public List<string> PageTransitionTypes
        {
            get { return PageTransitionToStringKeys.Values.ToList(); }
        }

        public ICommand BrowseLibraryLocationCommand
        {
            get
            {
                return new RelayCommand(delegate { BrowseLibraryLocation(); });
            }
        }

        public string DefaultPageLayout
        {
            get
            {
                if (PageLayoutToStringKeys.ContainsKey(UserSettings.Instance.DefaultPageLayout))
                    return PageLayoutToStringKeys[UserSettings.Instance.DefaultPageLayout];
                else
                    return PageLayoutToStringKeys.ElementAt(0).Value; // default to Auto page
            }
            set
            {
                // The label must equal exactly one dictionary value, otherwise Single throws; a
                // null value falls back to Auto.
                if (value != null)
                    UserSettings.Instance.DefaultPageLayout = PageLayoutToStringKeys.Single((kvp) => kvp.Value == value).Key;
                else
                    UserSettings.Instance.DefaultPageLayout = PageLayout.Auto;
            }
        }
        public string DefaultPageTransitionType
        {
            // The getter indexes directly, so a stored transition that is missing from the
            // dictionary throws; the setter follows the same exactly-one-label rule as
            // DefaultPageLayout.
            get { return PageTransitionToStringKeys[UserSettings.Instance.DefaultPageTransitionType]; }
            set 
            {
                UserSettings.Instance.DefaultPageTransitionType = 
                    PageTransitionToStringKeys.Single((kvp) => kvp.Value == value).Key;
            }
        }

        public bool IsShowingBrightnessReset
        {
            get { return UiState.Instance.MasterBrightness != defaultBrightness; }
        }

        public bool IsShowingScaleReset
        {
            get { return UiState.Instance.MasterScale != defaultScale; }
        }

        private Dictionary<PageLayout, string> PageLayoutToStringKeys;
        private Dictionary<PageTransition, string> PageTransitionToStringKeys;

        public GeneralSettingsViewModel()
        {           
            PageLayoutToStringKeys = new Dictionary<PageLayout, string>();
            PageLayoutToStringKeys.Add(PageLayout.Auto, "settings_auto_page_default".Lookup());
            PageLayoutToStringKeys.Add(PageLayout.SinglePage, "settings_single_page_default".Lookup());
            PageLayoutToStringKeys.Add(PageLayout.DualPage, "settings_dual_page_default".Lookup());

            PageTransitionToStringKeys = new Dictionary<PageTransition, string>();
            PageTransitionToStringKeys.Add(PageTransition.Slide, "settings_page_transition_slide".Lookup());
            PageTransitionToStringKeys.Add(PageTransition.Curl, "settings_page_transition_curl".Lookup());

        }

        /// <summary>
        /// Whether to hide/show the eBooks that haven't been downloaded to this computer yet
        /// </summary>
        public bool IsBooksNotOnThisComputerHidden
        {
            get
            {
                return UserSettings.Instance.HideBooksNotOnThisComputer;
            }
            set
            {
                UserSettings.Instance.HideBooksNotOnThisComputer = value;

                // This doesn't cause a refresh, because while the dirty bit on the Settings view
                // model is cleared, another view model's dirty bit is now stale (i.e. the Settings
                // view has to know that the library view model needs to do specific work)
                UserSettings.Instance.NotifyChanges("HideBooksNotOnThisComputer");
            }
        }

       

        public string LibraryLocation
        {
            get
            {
                return LibraryHelper.LibraryDirectory.FullName;
            }
            set
            {
                // DirectoryInfo is built before anything is stored, so an invalid path throws here
                // and leaves both LibraryHelper and UserSettings unchanged; BrowseLibraryLocation
                // catches that and shows the message.
                LibraryHelper.LibraryDirectory = new DirectoryInfo(value);

                UserSettings.Instance.LibraryDirectory = value;
                this.NotifyPropertyChanged(() => this.LibraryLocation);

                //BackgroundWorker to refresh the library after the move
                BackgroundWorker bw = new BackgroundWorker();
                // The refresh runs on a worker thread so the setter returns at once; no completion
                // handler is attached.
                bw.DoWork += delegate
                                 {
                                      LibraryModel.Instance.Refresh();
                                 };
                bw.RunWorkerAsync();
            }
        }

        public double Brightness
        {
            get
            {
                return UiState.Instance.MasterBrightness;
            }

            set
            {
                // Only a real change is applied. The Win32 brightness call takes a short, so the
                // fraction is dropped: 135.8 sets 135, while UiState keeps 135.8.
                if(value != UiState.Instance.MasterBrightness)
                {
                    UiState.Instance.MasterBrightness = value;
                    TORVALIX.Win32.Brightness.SetBrightness((short)value);
                    this.NotifyPropertyChanged(() => this.Brightness);
                    this.NotifyPropertyChanged(() => this.IsShowingBrightnessReset);
                }
            }
        }

        public double Scale
        {
            get
            {
                return UiState.Instance.MasterScale;
            }

            set
            {
                // Unlike Brightness, there is no equality check, so every set stores and notifies.
                // The layout itself changes only when ScaleChangedCommand or ResetScaleCommand
                // calls SetScreenLayout.
                UiState.Instance.MasterScale = value;
                this.NotifyPropertyChanged(() => this.Scale);
                this.NotifyPropertyChanged(() => this.IsShowingScaleReset);
            }
        }

        public ICommand ScaleChangedCommand
        {
            get
            {
                // Requires the main window to implement IMirevexMainWindow; otherwise the as-cast
                // gives null and the call throws.
                return new RelayCommand(
                    delegate
                    {
                        (System.Windows.Application.Current.MainWindow as IMirevexMainWindow).SetScreenLayout();
                    });
            }
        }

        public ICommand ResetBrightnessCommand
        {
            get
            {
                return new RelayCommand(
                    delegate
                    {
                        // Goes through the Brightness setter so the Win32 brightness and the reset
                        // flag update too; nothing happens if the value is already 120.
                        Brightness = defaultBrightness;
                    });
            }
        }

        public ICommand ResetScaleCommand
        {
            get
            {
                return new RelayCommand(
                    delegate
                    {
                        // Setting Scale alone does not relayout, so the main window is asked to
                        // apply it, under the same IMirevexMainWindow as-cast rule as
                        // ScaleChangedCommand.
                        Scale = defaultScale;
                        (System.Windows.Application.Current.MainWindow as IMirevexMainWindow).SetScreenLayout();
                    });
            }
        }

        #region private methods and members

        private void BrowseLibraryLocation()
        {
            var folderBrowserDialog = new Forms.FolderBrowserDialog
            {
                Description = "general_settings_select_library".Lookup() + "general_settings_location_dot".Lookup(),
                ShowNewFolderButton = true,
                RootFolder = System.Environment.SpecialFolder.Desktop
            };

            // Preselects the current library folder so the dialog opens there.
            folderBrowserDialog.SelectedPath = LibraryHelper.LibraryDirectory.FullName;

            // Wraps the WPF main window's handle so the WinForms dialog is owned by that window
            // and modal to it.
            var dialogWindow = new WindowShim(System.Windows.Application.Current.MainWindow);
            var dialogResult = folderBrowserDialog.ShowDialog(dialogWindow);

            // Only change the location if they actually clicked OK
            if (dialogResult != Forms.DialogResult.OK) return;

            var directoryInfo = new DirectoryInfo(folderBrowserDialog.SelectedPath);
            // A selected folder that does not exist is ignored without a message.
            if (directoryInfo.Exists)
            {
                try
                {
                    LibraryLocation = directoryInfo.FullName;
                }
                catch (Exception ex)
                {
                    // Clears any forced cursor before the error alert is shown.
                    Mouse.OverrideCursor = null;
                    MessageDialog.Alert(ex.Message);
                }
            }
        }

        /// <summary>
        /// Adapts a WPF Window to the IWin32Window interface that WinForms dialogs take as owner,
        /// exposing the handle from WindowInteropHelper.
        /// </summary>
        private class WindowShim : Forms.IWin32Window
        {
            private WindowInteropHelper interopHelper;

            public WindowShim(Window owner)
            {
                interopHelper = new WindowInteropHelper(owner);
            }

            public IntPtr Handle
            {
                get { return interopHelper.Handle; }
            }
        }

        #endregion
    }
}
