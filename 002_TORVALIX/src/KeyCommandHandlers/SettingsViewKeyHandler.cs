/*
 * Handles navigation keys on the settings view. Done and YellowButton go to the library, and
 * BlueButton and RedButton go to the store.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Windows;
using TORVALIX.Mirevex.Windows.Views.Library;
using System.Windows;
using TORVALIX.Windows.Views;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Mirevex.Windows.Views.Settings;

namespace TORVALIX.KeyCommandHandlers
{
    /// <summary>
    /// UI elements on each page handle keyboard commands specific to their view
    /// </summary>
    public class SettingsViewKeyHandler : KeyCommandHandlerBase
    {
        public SettingsViewKeyHandler()
            : base()
        {
            // Each action navigates by creating a new NavigationItem for its target view. No
            // action reads RegisteredElement, so they run the same whichever element registered.
            Actions = new Dictionary<KeyCombination, System.Action>() 
            {
                { KeyCombination.Done, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<LibraryView>());
                    } 
                },
                { KeyCombination.YellowButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<LibraryView>());
                    } 
                },
                { KeyCombination.BlueButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<StoreView>());
                    } 
                },
                { KeyCombination.RedButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<StoreView>());
                    } 
                }
            };
        }

        /// <summary>
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        public override Type ParentControl
        {
            get { return typeof(SettingsView); }
        }

        /// <summary>
        /// Every mapped key is accepted. CommandRouter has already dropped keys missing from
        /// Actions, so Escape on this view, for example, is neither run nor marked handled.
        /// </summary>
        protected override bool CanExecute(KeyCombination keyCombination)
        {
            return true;
        }
    }
}
