/*
 * Maps reading-view keys to actions. Play publishes an audio toggle message, three keys open
 * side-bar tabs, SelectAll only shows a localized message, and CopyToClipboard runs the copy
 * command. The ReadingViewModel is reached through the registered element's templated
 * ApplicationView, and the side bar through the element's own DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Mirevex.Windows.Views.Reading;
using System.Windows;
using TORVALIX.Windows;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using Microsoft.Practices.ServiceLocation;
using TORVALIX.Messaging;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views.Reading.SideBar;

namespace TORVALIX.KeyCommandHandlers
{
    /// <summary>
    /// UI elements on each page handle keyboard commands specific to their view
    /// </summary>
    internal partial class ReadingViewKeyHandler : KeyCommandHandlerBase
    {
        /// <summary>
        /// Resolved while the handler is constructed, so the service locator must already be set
        /// up, as the App static constructor does, before any instance is created.
        /// </summary>
        IEventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        public ReadingViewKeyHandler()
            : base()
        {
            Actions = new Dictionary<KeyCombination, System.Action>() 
            {
                { KeyCombination.Play, () =>
                    {
                        ToggleAudioPlayback();
                    } 
                },
                { KeyCombination.Search, () =>
                    {
                        // Each side-bar key passes a view type name together with its matching tab
                        // index to ShowTab.
                        ShowTab("TORVALIX.Windows.Views.Reading.SideBar.SearchPanelView", 4);
                    } 
                },
                { KeyCombination.ContentsView, () =>
                    {
                        ShowTab("TORVALIX.Windows.Views.Reading.SideBar.TableOfContentsPanelView", 0);
                    } 
                },
                { KeyCombination.GreenButton, () =>
                    {
                        ShowTab("TORVALIX.Windows.Views.Reading.SideBar.FavoritesPanelView", 3);
                    } 
                },
                { KeyCombination.SelectAll, () =>
                    {
                        (Application.Current.MainWindow as IMirevexMainWindow).ShowErrorMessage(LocalStringExtension.Lookup("rights_select_all"));
                    } 
                },
                { KeyCombination.CopyToClipboard, () =>
                    {
                        CopySelectedText();
                    }
                }
            };
        }

        /// <summary>
        /// Get type of the user control this key handler is registered for.
        /// </summary>
        public override Type ParentControl
        {
            get { return typeof(ReadingView); }
        }

        private void ToggleAudioPlayback()
        {
            _eventAggregator.Publish<BookActionMessage>(new BookActionMessage(BookActions.ToggleAudio));
        }

        /// <summary>
        /// Precondition: TemplatedParent is an ApplicationView whose DataContext is a
        /// ReadingViewModel; otherwise the direct casts throw.
        /// </summary>
        private void CopySelectedText()
        {
            ((ReadingViewModel)(((ApplicationView)(RegisteredElement.TemplatedParent)).DataContext)).CopyCommand.Execute(null);

        }

        /// <summary>
        /// Executes ToggleAllControlsCommand with true before switching the side bar to the
        /// requested tab. The registered element's DataContext must be a SideBarViewModel, or the
        /// cast throws.
        /// </summary>
        private void ShowTab(string tabType, int tabIndex)
        {
            ((ReadingViewModel)(((ApplicationView)(RegisteredElement.TemplatedParent)).DataContext)).ToggleAllControlsCommand.Execute(true);
            ((SideBarViewModel)RegisteredElement.DataContext).GoToViewType(tabType, tabIndex);
        }
    }
}
