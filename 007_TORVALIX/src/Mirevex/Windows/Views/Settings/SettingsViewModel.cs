/*
 * Hosts the settings tabs. The constructor builds eight TabItems, each carrying a NavigationItem
 * for one settings view type with an uppercased localized title. Selecting a tab sends its item to
 * a private ApplicationNavigation. Its Navigating event is handled by OnNavigating, which creates
 * or reuses the view, obscures the previous one, loads and reveals the new one and gives it focus.
 * Views holds the live view instances and CurrentView the one in front. Initialize attaches that
 * handler and Release detaches it, so navigation produces views only between those two calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Settings;
using TORVALIX.Globalization;
using TORVALIX.Navigation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Settings;
using System.Collections.Generic;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class SettingsViewModel : TORVALIX.Windows.Views.Settings.SettingsViewModel
    {
        #region private member variables

        private IApplicationView _currentView;

        private ObservableCollection<TabItem> _navigationItems;
        private TabItem _selectedNavigationItem;
        private ApplicationNavigation _settingsNavigationModel;
        private ObservableCollection<IApplicationView> _views;

        #endregion

        #region Properties

        public IApplicationView CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                NotifyPropertyChanged(() => CurrentView);
            }
        }

        public ObservableCollection<TabItem> NavigationItems
        {
            get { return _navigationItems; }
            set
            {
                _navigationItems = value;
                NotifyPropertyChanged(() => NavigationItems);
            }
        }

        public TabItem SelectedNavigationItem
        {
            get { return _selectedNavigationItem; }

            set
            {
                // Only a real change acts. A null selection is stored without navigating, and a
                // tab whose DataContext is not an INavigationItem is selected but navigates
                // nowhere.
                if (_selectedNavigationItem != value)
                {
                    _selectedNavigationItem = value;
                    if (value != null)
                    {
                        var nav = _selectedNavigationItem.DataContext as INavigationItem;
                        if (nav != null)
                        {
                            // Before Initialize this call runs with no Navigating handler
                            // attached; Initialize then repeats the navigation for the selected
                            // tab.
                            _settingsNavigationModel.Navigate(nav);
                        }
                    }
                    NotifyPropertyChanged(() => SelectedNavigationItem);
                }
            }
        }

        public void SetViewByName(string viewName)
        {
            foreach (TabItem item in NavigationItems)
            {
                // Headers are uppercased titles, so the case-insensitive compare accepts any
                // casing; the first match wins, and no match leaves the selection as it was.
                if (item.Header.ToString().Equals(viewName, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectedNavigationItem = item;
                    break;
                }
            }
        }

        public ObservableCollection<IApplicationView> Views
        {
            get { return _views; }
            set
            {
                _views = value;
                NotifyPropertyChanged(() => Views);
            }
        }

        #endregion

        /// <summary>
        /// Views whose Lifetime is FullyRetained, keyed by view type, so that navigating to the
        /// same type again reuses the instance instead of creating one; entries are never removed.
        /// </summary>
        private Dictionary<Type, Object> retainedControls = new Dictionary<Type, object>();

        public SettingsViewModel()
        {
            // Views starts empty; OnNavigating is what adds view instances to it.
            Views = new ObservableCollection<IApplicationView>();

            _settingsNavigationModel = new ApplicationNavigation();
            // Tab order follows this list, and ToUpperInvariant makes each header uppercase
            // regardless of culture.
            NavigationItems = new ObservableCollection<TabItem>(new List<TabItem>
                                                                          {
                                                                              CreateTabItem(
                                                                                  new NavigationItem
                                                                                      <AccountSettingsView>(
                                                                                      "settings_view_account".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem<GeneralSettingsView
                                                                                          >(
                                                                                      "settings_view_general".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem
                                                                                      <SpeechSettingsView>(
                                                                                      "settings_view_speech".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem
                                                                                      <ParentalControlsView>(
                                                                                      "advanced_settings_parental_control"
                                                                                          .Lookup().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem
                                                                                      <AdvancedSettingsView>(
                                                                                      "settings_view_advanced".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem<KeyCommandsView>(
                                                                                      "settings_view_key_commands".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem<HelpSettingsView>(
                                                                                      "settings_view_help".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                              CreateTabItem(
                                                                                  new NavigationItem
                                                                                      <AboutSettingsView>(
                                                                                      "settings_about".Lookup
                                                                                          ().ToUpperInvariant())),
                                                                          });
        }

        #region ApplicationViewModel overrides

        public override void Initialize()
        {
            base.Initialize();

            ApplicationModel.Current.Title = "app_settings".Lookup();
            ApplicationModel.Current.Subtitle = null;

            // The navigation model is initialized before the handler is attached, and the handler
            // before any navigation, so the view for a tab chosen earlier is built here.
            _settingsNavigationModel.Initialize();
            _settingsNavigationModel.Navigating += OnNavigating;

            if (SelectedNavigationItem != null)
            {
                _settingsNavigationModel.Navigate(SelectedNavigationItem.DataContext as INavigationItem);
            }
        }

        public override void Release()
        {
            base.Release();
            // Retained views stay in retainedControls and in Views after release.
            _settingsNavigationModel.Navigating -= OnNavigating;
            _settingsNavigationModel.Release();
        }

        #endregion

        #region private methods

        private TabItem CreateTabItem(INavigationItem navigationItem)
        {
            // DataContext carries the navigation item back to the SelectedNavigationItem setter,
            // and Header is the title that SetViewByName matches against.
            var tabItem = new TabItem
                              {
                                  DataContext = navigationItem,
                                  Header = navigationItem.Title
                              };

            return tabItem;
        }

        private void OnNavigating(object sender, NavigationEventArgs args)
        {
            bool restoring = false ;
            // Start the transition on the current view if it exists
            var oldView = CurrentView;

            IApplicationView view = null;

            // A retained instance is reused and marked as restoring: it was never removed from
            // Views and must not be added twice.
            if (retainedControls.ContainsKey(args.Item.Type))
            {
                view = retainedControls[args.Item.Type] as IApplicationView;
                restoring = true;
            }
            else
            {
                // The view type needs a parameterless constructor. An instance that is not a
                // FrameworkElement, including a null from the as-cast, makes the check below
                // throw.
                view = Activator.CreateInstance(args.Item.Type) as IApplicationView;

                if (!(view is System.Windows.FrameworkElement))
                {
                    throw new Exception("Derived View classes must implement be derived from FrameworkElement");
                } 
            }

            // Remove previous view
            if (oldView != null)
            {
                // Removal waits for the old view's next visual-state change rather than happening
                // at once, so the old view can transition out; a FullyRetained view is kept in
                // Views for later reuse.
                oldView.CurrentVisualStateChanged += (s, e) =>
                {
                    if (oldView.Lifetime != ApplicationViewLifetime.FullyRetained)
                    {
                        Views.Remove(oldView);
                    }
                };

                // Allow the old view a chance to react when it is completely off screen
                oldView.Obscure();
              }

            // The view becomes CurrentView and joins Views before Load, and Reveal and
            // SetInitialFocus come last; the cast to IFocusAware throws for a view that does not
            // implement it.
            if (view != null)
            {
                CurrentView = view;

                if (!restoring)
                {
                    Views.Add(view);
                }

                // Parameters must be null or an object array, otherwise this cast throws.
                view.Load((object[])args.Item.Parameters);

                // Registered after Load, so a view counts as retained by the Lifetime it reports
                // once loaded.
                if (view != null && view.Lifetime == ApplicationViewLifetime.FullyRetained)
                {
                    if (!retainedControls.ContainsKey(args.Item.Type))
                    {
                        retainedControls.Add(args.Item.Type, view);
                    }
                }
                // Transition the current view into the foreground
                CurrentView.Reveal();
                ((IFocusAware)CurrentView).SetInitialFocus();
            }
        }

        #endregion
    }
}
