/*
 * A loading indicator that stays collapsed until its own IsEnabled dependency property becomes
 * true. The property's change callback then calls StartAnimation, which shows the control and
 * enables the Spinner element. Setting it back to false calls StopAnimation, which collapses the
 * control and disables the Spinner through the Dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Controls
{
    /// <summary>
    /// Interaction logic for StoreLoader.xaml
    /// </summary>
    public partial class StoreLoader : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// The callback runs only when the stored value changes, so setting true twice in a row
        /// calls StartAnimation once.
        /// </summary>
        public static DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(StoreLoader), new PropertyMetadata(OnIsEnabledChanged));
        #endregion

        public StoreLoader()
        {
            InitializeComponent();
            // Starting collapsed keeps the loader hidden until IsEnabled is first set to true.
            Visibility = Visibility.Collapsed;
        }

        #region Properties
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
        #endregion

        /// <summary>
        /// Static callback for all instances; sender is the StoreLoader whose value changed.
        /// </summary>
        private static void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StoreLoader loader = sender as StoreLoader;

            if ((bool)e.NewValue)
            {
                loader.StartAnimation();
            }
            else
            {
                loader.StopAnimation();
            }
        }

        /// <summary>
        /// Changes Visibility directly, so it must be called on the UI thread.
        /// </summary>
        public void StartAnimation()
        {
            this.Visibility = Visibility.Visible;
            Spinner.IsEnabled = true;
        }

        public void StopAnimation()
        {
            var method = new System.Action (() =>
                               {
                                   this.Visibility = Visibility.Collapsed;
                                   Spinner.IsEnabled = false;
                               });
            // Dispatcher.Invoke runs the action on the control's UI thread and blocks until it
            // finishes, so StopAnimation may be called from another thread.
            this.Dispatcher.Invoke(method);
        }
    }
}
