using TORVALIX.Windows.Views;
using TORVALIX.Windows.Media.Animation;
using System;
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    /// <summary>
    /// The SideBar is a Panel that displays Settings and Information pertaining to what is View on the Main Part of the Main Page
    /// </summary>
    public class SideBarView : ApplicationView
    {
        /// <summary>
        /// Gets or sets the current document source.
        /// </summary>
        public IDocumentSource DocumentSource
        {
            get { return (IDocumentSource)GetValue(DocumentSourceProperty); }
            set { SetValue(DocumentSourceProperty, value); }
        }

        /// <summary>
        /// Handles updating the DocumentSource.
        /// </summary>
        /// <param name="o">Source of the event.</param>
        /// <param name="args">The event arguments.</param>
        private static void OnDocumentSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // Static callback shared by all instances, so the sender is checked before use.
            SideBarView view = o as SideBarView;
            if (view == null)
            {
                return;
            }

            SideBarViewModel viewModel = view.ViewModel as SideBarViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Null when the source is cleared or the new value is not an IDocumentSource.
            viewModel.DocumentSource = args.NewValue as IDocumentSource;
        }

        /// <summary>
        /// Updates listener values.
        /// </summary>
        /// <param name="o">Source of the event.</param>
        /// <param name="args">The event arguments.</param>
        private static void OnExpandedStateChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            FrameworkElement element = o as FrameworkElement;
            if (element == null)
            {
                return;
            }

            SideBarView view = o as SideBarView;
            if (view == null)
            {
                return;
            }

            SideBarViewModel viewModel = view.ViewModel as SideBarViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Any value other than Collapsed is treated as expanded.
            if ((ExpandedStates)args.NewValue == ExpandedStates.Collapsed)
            {
                viewModel.Collapse();
            }
            else
            {
                viewModel.Expand();

                // The panel takes focus first. The selected tab item is focused after a delay
                // because its container may not be generated yet.
                element.Focus();

                var delay = TimeSpan.FromMilliseconds(100);

                // Runs after 100 ms. If the template or the tab container is still missing by
                // then, focus stays on the panel.
                AnimationHelper.Delay(delay, () =>
                {
                    (element as SideBarView).SetTabControlFocus();
                });
            }
        }

        /// <summary>
        /// DependencyProperty for the Expanded State
        /// </summary>
        public static DependencyProperty ExpandedStateProperty
            = DependencyProperty.Register("ExpandedState", typeof(ExpandedStates), typeof(SideBarView), new PropertyMetadata(ExpandedStates.Collapsed, new PropertyChangedCallback(OnExpandedStateChanged)));

        /// <summary>
        /// DependencyProperty for the DocumentSource.
        /// </summary>
        public static readonly DependencyProperty DocumentSourceProperty
            = DependencyProperty.Register("DocumentSource", typeof(IDocumentSource), typeof(SideBarView), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDocumentSourceChanged)));

        /// <summary>
        /// Initializes a new instance of the <see cref="SideBarView" /> class.
        /// </summary>
        public SideBarView()
        {
            DefaultStyleKey = typeof(SideBarView);
            DataContext = new SideBarViewModel();
        }

        /// <summary>
        /// Gets or sets the Expanded State of the Panel.
        /// </summary>
        public ExpandedStates ExpandedState
        {
            get { return (ExpandedStates)GetValue(ExpandedStateProperty); }
            set { SetValue(ExpandedStateProperty, value); }
        }

        /// <summary>
        /// Set the keyboard focus to the TabControl tabs.
        /// </summary>
        private void SetTabControlFocus()
        {
            var tabControl = GetTemplateChild<TabControl>("TabControl");
            if (tabControl != null)
            {
                // The view model's SelectedTabIndex is used directly as the item index in the
                // TabControl.
                int selectedTabIndex = (ViewModel as SideBarViewModel).SelectedTabIndex;
                var selectedItem = tabControl.ItemContainerGenerator.ContainerFromIndex(selectedTabIndex) as TabItem;
                // ContainerFromIndex returns null while the container has not been generated, and
                // then focus is left unchanged.
                if (selectedItem != null)
                {
                    selectedItem.Focus();
                }
            }
        }
    }
}
