/*
 * Shows the recommendations page with a directly created RecommendationsViewModel as its
 * DataContext.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Data;
using TORVALIX.Models;
using TORVALIX.Navigation;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;


namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class RecommedationsView : ApplicationView
    {
        public RecommedationsView()
        {
            DefaultStyleKey = typeof(RecommedationsView);

            this.DataContext = new RecommendationsViewModel();
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // Focus is taken one second after load through AnimationHelper.Delay, not during the
            // Loaded event itself.
            AnimationHelper.Delay(TimeSpan.FromSeconds(1), () => { this.Focus(); });
        }

    }
}
