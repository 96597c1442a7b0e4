/*
 * Handles keys on the store view. Escape focuses a visible registered text box, Done and
 * YellowButton open settings, BlueButton and RedButton open the library, and Previous and Next
 * move through navigation history.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Windows;
using TORVALIX.Mirevex.Windows.Views.Store;
using System.Windows;
using TORVALIX.Windows.Views;
using System.Windows.Controls;
using TORVALIX.Windows.Views.Reading.SideBar;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Settings;

namespace TORVALIX.KeyCommandHandlers
{
    /// <summary>
    /// UI elements on each page handle keyboard commands specific to their view
    /// </summary>
    internal class StoreViewKeyHandler : KeyCommandHandlerBase
    {
        public StoreViewKeyHandler()
            : base()
        {
            // Unlike the library and settings handlers, this map also includes Previous and Next,
            // so history navigation works while the store is shown.
            Actions = new Dictionary<KeyCombination, System.Action>() 
            {
                { KeyCombination.Escape, () =>
                    {
                        // Escape returns keyboard focus to the registered text box.
                        RegisteredElement.Focus();
                    }
                },
                { KeyCombination.Done, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<SettingsView>());
                    } 
                },
                { KeyCombination.YellowButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<SettingsView>());
                    } 
                },
                { KeyCombination.BlueButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<LibraryView>());
                    } 
                },
                { KeyCombination.RedButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<LibraryView>());
                    } 
                },
                { KeyCombination.Previous, () =>
                    {
                        // Both history keys go through ApplicationModel.Current.Navigation, the
                        // same navigation object the other handlers use.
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
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        public override Type ParentControl
        {
            get { return typeof(StoreView); }
        }

        protected override bool CanExecute(KeyCombination keyCombination)
        {
            // Escape is the only key with a condition: it runs only when the registered element is
            // a visible TextBox. On any other element it is neither run nor marked handled, while
            // all other mapped keys always run.
            if (keyCombination != KeyCombination.Escape)
            {
                return true;
            }

            //Escape is only handled by a visible text box
            return RegisteredElement is TextBox && RegisteredElement.IsVisible;
        }
    }
}
