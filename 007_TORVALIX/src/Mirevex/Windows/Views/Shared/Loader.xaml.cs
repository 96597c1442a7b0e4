/*
 * A loading indicator control whose three dependency properties switch it on, switch progress
 * display on, and carry the progress value; setting DataContext to itself lets its XAML bind to
 * them directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace TORVALIX.Mirevex.Windows.Views.Shared
{
    public partial class Loader : UserControl {
        /// <summary>
        /// Registered without metadata, so the defaults are false, false and 0.0; this IsEnabled is
        /// Loader's own property, separate from the inherited UIElement one.
        /// </summary>
        public static DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(Boolean), typeof(Loader));
        public static DependencyProperty IsProgressEnabledProperty = DependencyProperty.Register("IsProgressEnabled", typeof(Boolean), typeof(Loader));
        public static DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(Loader));

        public Loader() {
            InitializeComponent();
            DataContext = this;
        }

        public Boolean IsEnabled {
            get { return (Boolean)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Boolean IsProgressEnabled {
            get { return (Boolean)GetValue(IsProgressEnabledProperty); }
            set { SetValue(IsProgressEnabledProperty, value); }
        }

        public double Progress {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
    }
}
