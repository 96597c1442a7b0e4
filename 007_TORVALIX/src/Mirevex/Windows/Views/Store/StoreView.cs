/*
 * Store page control that gets its view model through MEF and, once loaded, finds the first
 * TabControl in its visual tree and hooks that tab strip's mouse-up. A click on the catalogs tab
 * while the store is already showing catalogs runs the catalogs view model's back command. On
 * reveal, after the theme's creation delay, it makes sure a tab is current and gives that tab's
 * container keyboard focus. In accessible mode, Tab and arrow navigation cycle within the control.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TORVALIX.Configuration;
using TORVALIX.MEF;
using TORVALIX.Windows.Media.Animation;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class StoreView : TORVALIX.Windows.Views.Store.StoreView
    {
        TabControl _tab;

        /// <summary>
        /// MEF injects the store view model here. The setter makes it the DataContext and the
        /// getter reads it back from there, so the getter is null if DataContext holds anything
        /// else.
        /// </summary>
        [Import]
        public StoreViewModel ViewModel
        {
            get { return DataContext as StoreViewModel; }
            set { DataContext = value; }
        }

        public StoreView()
        {
            // Indicate to the system that this control uses the style key
            // assigned to the type
            DefaultStyleKey = typeof(StoreView);
            // The TabControl is looked up in Loaded, when the template's visual tree exists.
            Loaded += StoreView_Loaded;
            // Fills the [Import] properties, which sets ViewModel and with it the DataContext.
            CompositionInitializer.SatisfyImports(this);


            // Cycle mode wraps focus from the last element back to the first, for both Tab and
            // arrow keys, so focus stays inside the store.
            if (UserSettings.Instance.EnableAccessibleMode)
            {
                // For Narrator
                KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
                KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
            }
        }

        private void StoreView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once in WPF, so the tree search runs only until a
            // TabControl has been found.
            if (_tab == null)
            {
                _tab = GetTabControl(this);
            }

            // Attach event handlers after template is loaded
            _tab.PreviewMouseUp -= new MouseButtonEventHandler(OnPreviewMouseUp);
            // Paired with the removal just above, so however often Loaded fires, only one
            // subscription remains.
            _tab.PreviewMouseUp += new MouseButtonEventHandler(OnPreviewMouseUp);
        }

        void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            // Hit-tests at the pointer position, taken relative to the tab control, to find the
            // visual that was actually clicked.
            HitTestResult result = VisualTreeHelper.HitTest(tabControl, e.GetPosition(tabControl));

            if (result != null && result.VisualHit != null)
            {
                // Walks up from the hit visual to its TabItem; a click outside any tab yields null
                // and is ignored.
                TabItem tabItem = TreeHelper.FindParent<TabItem>(result.VisualHit);
                if (tabItem != null)
                {
                    var navItem = tabItem.DataContext as TORVALIX.Navigation.INavigationItem;
                    // Only a click on the catalogs tab while catalogs is already the current store
                    // view counts, and then it acts as a back step inside the catalogs view model.
                    if (navItem.Type == typeof(CatalogsView) && StoreViewModel.Instance.Navigation.CurrentItem.Type == typeof(CatalogsView))
                    {
                        var viewModel = CatalogsViewModel.Instance;
                        if (viewModel != null)
                        {
                            viewModel.BackButtonClickedCommand.Execute(null);
                        }
                    }
                }
            }
        }

        protected override void OnReveal()
        {
            base.OnReveal();

            // Deferred by DelayCreation. If Loaded has not found a TabControl yet, _tab is null
            // and nothing is focused.
            AnimationHelper.Delay(DelayCreation,
                delegate
                {
                    if (_tab != null)
                    {
                        // With no current item, the first tab becomes current, so there is a tab
                        // to focus.
                        if (_tab.Items.CurrentItem == null)
                        {
                            _tab.Items.MoveCurrentToFirst();
                        }

                        FrameworkElement tabItem = (_tab.ItemContainerGenerator.ContainerFromItem(_tab.Items.CurrentItem) as FrameworkElement);
                        tabItem.Focus();
                    }
                });
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its descendants, and the
        /// first TabControl met is returned, or null if there is none. Example: for a Grid holding
        /// a Border that wraps a TabControl, followed by a second TabControl, the one inside the
        /// Border is returned.
        /// </summary>
        private static TabControl GetTabControl(DependencyObject parent)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject depObj = VisualTreeHelper.GetChild(parent, i);
                if (depObj is TabControl)
                {
                    return (depObj as TabControl);
                }

                TabControl child = GetTabControl(depObj);
                if (child != null)
                {
                    return (child);
                }
            }
            return (null);
        }

        /// <summary>
        /// Delay used by OnReveal, read from the current theme on each access.
        /// </summary>
        public override TimeSpan DelayCreation
        {
            get { return ApplicationModel.Current.Theme.CurrentTheme.StoreDelayCreation; }
        }
    }
}
