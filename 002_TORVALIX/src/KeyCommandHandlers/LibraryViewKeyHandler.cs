/*
 * Handles keys for the library view. Escape returns focus to a visible text box, Enter opens the
 * selected book's details, and the coloured and Done keys navigate to the store or settings. The
 * base CommandRouter looks up each key in Actions, asks CanExecute, then marks the key handled.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Windows;
using TORVALIX.Mirevex.Windows.Views.Library;
using System.Windows;
using TORVALIX.Windows.Views;
using System.Windows.Controls;
using TORVALIX.Windows.Views.Reading.SideBar;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Mirevex.Windows.Views.Settings;

namespace TORVALIX.KeyCommandHandlers
{
    /// <summary>
    /// UI elements on each page handle keyboard commands specific to their view
    /// </summary>
    public class LibraryViewKeyHandler : KeyCommandHandlerBase
    {
        public LibraryViewKeyHandler()
            : base()
        {
            // Done and YellowButton both lead to the store, and BlueButton and RedButton both lead
            // to settings. Each navigation creates a fresh NavigationItem.
            Actions = new Dictionary<KeyCombination, System.Action>() 
            {
                { KeyCombination.Escape, () =>
                    {
                        // Escape moves keyboard focus to the registered text box itself.
                        RegisteredElement.Focus();
                    }
                },
                { KeyCombination.Enter, () =>
                    {
                        ShowSelectedBookDetails();
                    }
                },
                { KeyCombination.Done, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<StoreView>());
                    } 
                },
                { KeyCombination.YellowButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<StoreView>());
                    } 
                },
                { KeyCombination.BlueButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<SettingsView>());
                    } 
                },
                { KeyCombination.RedButton, () =>
                    {
                        ApplicationModel.Current.Navigation.Navigate(
                            new Navigation.NavigationItem<SettingsView>());
                    } 
                }
            };
        }

        /// <summary>
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        public override Type ParentControl
        {
            get { return typeof(LibraryView); }
        }

        protected override bool CanExecute(KeyCombination keyCombination)
        {
            // Every mapped key except Escape runs whatever element registered. Unmapped keys never
            // get here, because CommandRouter checks Actions first.
            if (keyCombination != KeyCombination.Escape)
            {
                return true;
            }

            //Escape is only handled by a visible text box
            return RegisteredElement is TextBox && RegisteredElement.IsVisible;
        }

        /// <summary>
        /// Reaches the LibraryViewModel through the ApplicationView that templates the registered
        /// element. Nothing runs when the element is not templated, the model is of another type,
        /// or no book is selected, yet CommandRouter still marks Enter handled.
        /// </summary>
        private void ShowSelectedBookDetails()
        {
            // When applicationView template is applied to LibraryView user control
            if (null != RegisteredElement.TemplatedParent &&
                (RegisteredElement.TemplatedParent as ApplicationView).DataContext is LibraryViewModel)
            {

                LibraryViewModel parentViewModel = (RegisteredElement.TemplatedParent as
                    ApplicationView).DataContext as LibraryViewModel;

                //Execute the ShowBookDetail command on LibraryViewModel.SlectedBook.
                if (parentViewModel != null && parentViewModel.SelectedBookViewModel != null)
                {
                    parentViewModel.SelectedBookViewModel.ShowBookDetailCommand.Execute(null);
                }
            }
        }
    }
}
