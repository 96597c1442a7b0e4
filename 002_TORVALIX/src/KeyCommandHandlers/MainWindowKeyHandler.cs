using System;
using System.Collections.Generic;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Windows;
using TORVALIX.Mirevex.Windows.Views.Reading;
using System.Windows.Controls;
using TORVALIX.Windows.Views.Reading.SideBar;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Mirevex.Windows.Views.Settings;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Mirevex.Windows.Views.GetStarted;

namespace TORVALIX.KeyCommandHandlers
{
    /// <summary>
    /// MainWindow handles keyboard commands associated with navigation during JAWS emulation
    /// </summary>
    public class MainWindowKeyHandler : KeyCommandHandlerBase
    {
        public MainWindowKeyHandler()
            : base()
        {
            // Tool1 to Tool4 map to settings, library, store and sign out; Previous and Next go
            // through the main navigation history.
            Actions = new Dictionary<KeyCombination, System.Action>() 
            {
                { KeyCombination.Tool1, () =>
                    {
                        // Settings opens through the dialog view model rather than the main
                        // navigation, unlike the library.
                        DialogViewModel.Instance.Navigate(
                            new Navigation.NavigationItem<SettingsView>(new object()));
                    } 
                },
                { KeyCombination.Tool2, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<LibraryView>());

                    }
                },
                { KeyCombination.Tool3, () =>
                    {
                        GoToStoreView();
                    }
                },
                { KeyCombination.Tool4, () =>
                    {
                        SignOut();
                    }
                },
                { KeyCombination.Previous, () =>
                    {
                        ApplicationModel.Current.Navigation.NavigateBack();
                    }
                },
                { KeyCombination.Next, () =>
                    {
                        ApplicationModel.Current.Navigation.NavigateForward();
                    }
                }
            };
        }

        /// <summary>
        /// Each navigation key is refused while its target view is already current, and the library
        /// and store keys before the first navigation (the EULA); unmapped keys are refused.
        /// </summary>
        protected override bool CanExecute(KeyCombination keyCombination)
        {
            switch (keyCombination)
            {
                case KeyCombination.Tool1:
                    return !(DialogViewModel.Instance.CurrentView is SettingsView);
                case KeyCombination.Tool2:
                    return ApplicationModel.Current.Navigation.CurrentItem != null &&
                        ApplicationModel.Current.Navigation.CurrentItem.Type != typeof(LibraryView);
                case KeyCombination.Tool3:
                    return ApplicationModel.Current.Navigation.CurrentItem != null &&
                        ApplicationModel.Current.Navigation.CurrentItem.Type != typeof(StoreView);
                case KeyCombination.Tool4:
                case KeyCombination.Previous:
                case KeyCombination.Next:
                    return true;
                default:
                    return false;
            }
        }

        private static void GoToStoreView()
        {
            ApplicationModel.Current.Navigation.Navigate(new Navigation.NavigationItem<StoreView>());
        }

        /// <summary>
        /// Logs out first, then returns to the get-started view.
        /// </summary>
        private static void SignOut()
        {
            TORVALIX.Models.AuthenticationModel.Current.Logout();

            ApplicationModel.Current.Navigation.Navigate(
                new Navigation.NavigationItem<GetStartedView>());
        }
        
        /// <summary>
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        public override Type ParentControl
        {
            get { return typeof(MainWindow); }
        }
    }
}
