/*
 * Defines the library page view, which creates its own view model, stays semi-persistent between
 * visits and delays its creation by an interval taken from the theme. In accessible mode, keyboard
 * focus cycles within the view. Each time the view is revealed, after the same delay, focus moves
 * to the first book in the AllBooksListBox template part.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using TORVALIX.Configuration;
using TORVALIX.Models;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class LibraryView : ApplicationView
    {
        public LibraryView()
            : base()
        {
            DefaultStyleKey = typeof(LibraryView);

            DataContext = new LibraryViewModel();

            // Tab and arrow-key navigation wrap around instead of leaving the view.
            if (UserSettings.Instance.EnableAccessibleMode)
            {
                KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
                KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
            }
        }

        public override ApplicationViewLifetime Lifetime
        {
            get
            {
                return ApplicationViewLifetime.Semipersistent;
            }
        }

        public override TimeSpan DelayCreation
        {
            get
            {
                return ApplicationModel.Current.Theme.CurrentTheme.LibraryDelayCreation;
            }
        }

        protected override void OnReveal()
        {
            base.OnReveal();

            // Runs after the same creation delay. If the list part or its first item container is
            // not available by then, nothing is focused.
            AnimationHelper.Delay(DelayCreation, () =>
             {
                 var allBooksListBox = GetTemplateChild<AccessibleListBox>("AllBooksListBox", false);

                 if (allBooksListBox != null)
                 {
                     var listBoxItem = allBooksListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                     if (listBoxItem != null)
                     {
                         listBoxItem.Focus();
                     }
                 }
             });
        }
    }
}
