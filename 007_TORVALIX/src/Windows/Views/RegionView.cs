using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;

namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// The application's named regions (main, modal dialog, overlay, tour ...). A region is shown
    /// by the ItemsControl whose RegionName names it; a region is one per name for the whole
    /// application, so a view model passed in only names the caller.
    /// </summary>
    public static class RegionView
    {
        private const string MainRegionName = "MainRegion";
        private const string ModalRegionName = "ModalRegion";
        private const string OverlayRegionName = "OverlayRegion";

        private static readonly IRegionManager _regionManager = new RegionManager();
        private static readonly System.Collections.Generic.Dictionary<string, IRegion> _regions = new System.Collections.Generic.Dictionary<string, IRegion>();

        #region RegionName

        /// <summary>
        /// Set on an ItemsControl to show the views of the region of that name.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionView),
                                                new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject target)
        {
            return (string)target.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject target, string value)
        {
            target.SetValue(RegionNameProperty, value);
        }

        private static void OnRegionNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var host = o as ItemsControl;
            if (host != null)
            {
                host.ItemsSource = e.NewValue == null ? null : GetRegion(null, (string)e.NewValue).Views;
            }
        }

        #endregion

        /// <summary>
        /// The region of that name, made on first use.
        /// </summary>
        public static IRegion GetRegion(object viewModel, string regionName)
        {
            IRegion region;
            if (!_regions.TryGetValue(regionName, out region))
            {
                region = new Region(regionName, _regionManager);
                _regions.Add(regionName, region);
            }
            return region;
        }

        /// <summary>
        /// The region over the main views (book hovers).
        /// </summary>
        public static IRegion GetMainRegion()
        {
            return GetRegion(null, MainRegionName);
        }

        /// <summary>
        /// Removes the views of the view's type from the region when it holds one, else adds the
        /// view (and reveals it when reveal and it is an application view). forceClose only
        /// removes: the view's type, or every view when view is null.
        /// </summary>
        public static void ToggleView(object viewModel, object view, IRegion region, bool reveal = true, bool forceClose = false)
        {
            var shown = region.Views.Where(v => view == null || v.GetType() == view.GetType()).ToList();
            if (shown.Count > 0 || forceClose)
            {
                shown.ForEach(region.Remove);
                return;
            }

            region.Add(view);
            var applicationView = view as IApplicationView;
            if (reveal && applicationView != null)
            {
                applicationView.Reveal();
            }
        }

        /// <summary>
        /// As ToggleView, with the view made only when the region holds no T.
        /// </summary>
        public static void ToggleView<T>(object viewModel, Func<T> createView, IRegion region, bool reveal = true, bool forceClose = false)
        {
            var shown = region.Views.OfType<T>().FirstOrDefault();
            if (shown == null && forceClose)
            {
                return;
            }
            ToggleView(viewModel, shown != null ? shown : (object)createView(), region, reveal, forceClose);
        }

        /// <summary>
        /// Closes the modal dialog: empties the modal region.
        /// </summary>
        public static void HideDialog(object viewModel)
        {
            Clear(GetRegion(viewModel, ModalRegionName));
        }

        /// <summary>
        /// Shows the view alone in the overlay region (context menus).
        /// </summary>
        public static void ShowOverlay(object viewModel, object view)
        {
            IRegion overlay = GetRegion(viewModel, OverlayRegionName);
            Clear(overlay);
            overlay.Add(view);
        }

        /// <summary>
        /// Empties the overlay region.
        /// </summary>
        public static void HideOverlay(object viewModel)
        {
            Clear(GetRegion(viewModel, OverlayRegionName));
        }

        private static void Clear(IRegion region)
        {
            region.Views.ToList().ForEach(region.Remove);
        }
    }
}
