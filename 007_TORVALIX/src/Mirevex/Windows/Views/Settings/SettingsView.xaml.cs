/*
 * Concrete settings shell. It sets its own style key and a new SettingsViewModel, makes keyboard
 * navigation cycle in accessible mode, and on load can switch to a tab named by the caller.
 */
using System;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Configuration;
using TORVALIX.Globalization;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views.Settings;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class SettingsView : TORVALIX.Windows.Views.Settings.SettingsView
    {
        public SettingsView()
        {
            this.DefaultStyleKey = typeof(SettingsView);
            this.DataContext = new SettingsViewModel();
        }

        protected override void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // In accessible mode, Tab and arrow-key focus wrap around inside this view instead of
            // leaving it.
            if (UserSettings.Instance.EnableAccessibleMode)
            {
                KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
                KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
            }
        }

        private object[] _parameters;

        protected override void OnLoad(object parameters)
        {
            base.OnLoad(parameters);

            // Wait for the view to be loaded and transitioned in before setting the visible tab
            AnimationHelper.Delay(TimeSpan.FromMilliseconds(500),
                                  delegate
                                      {
                                          // Parameters must be an object array whose first
                                          // element's text matches a tab header, compared ignoring
                                          // case; an empty array would throw on the index.
                                          _parameters = parameters as object[];
                                          if (_parameters != null)
                                          {
                                              ((SettingsViewModel)ViewModel).SetViewByName(
                                                  _parameters[0].ToString());
                                          }
                                      });
        }
    }
}
