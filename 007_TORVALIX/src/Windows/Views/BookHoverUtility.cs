using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Data;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Configuration;

namespace TORVALIX.Windows.Views {
    internal class BookHoverUtility {
        public enum HoverStates {
            ShowHover,
            HideHover
        }

        /// <summary>
        /// Returns the first T already in the main region, creating and adding one only when none
        /// exists, so all callers share one hover.
        /// </summary>
        public static T Initialize<T>() where T : FrameworkElement, new() {
            var bookTray = RegionView.GetMainRegion();
            // If we don't yet have a BookHover instance, create one and put it into the book tray.
            var hover = bookTray.Views.Where(view => view is T).FirstOrDefault() as T;
            if (hover == null) {
                hover = new T();
                Func<T> lazyHover = () => { return hover; };
                RegionView.ToggleView(null, lazyHover, bookTray);
            }

            return hover;
        }

        public static T ShowBookHover<T>(FrameworkElement container) where T : FrameworkElement, new() {
            var hover = Initialize<T>();
            // Opacity 1.0 means the hover is already shown, so it is forced hidden first to let
            // the show transition run again.
            if (hover.Opacity == 1.0) {
                // reset the state since windows will not transition between two shown states
                BookHoverUtility.HideBookHover<T>(true);
            }
            // The show and the positioning are deferred through Execute.EndOfMessageLoop rather
            // than run inline after the forced hide.
            Execute.EndOfMessageLoop(() => {
                // show the hover BookDetails
                VisualStateManager.GoToState(hover, BookHoverUtility.HoverStates.ShowHover.ToString(), true);

                var containerOffset = container.TransformToVisual(Window.GetWindow(container));
                var containerPoint = containerOffset.Transform(new Point(0, 0));
                // attempt to center the popup in the middle of the container
                var horizontalCenter = (container.ActualWidth - 14.0 - hover.Width) / 2.0;
                // 14 = visual padding of the container -- top, left
                hover.Margin = new Thickness(containerPoint.X + horizontalCenter, containerPoint.Y - 28.0, 0, 0);

            });
            return hover;
        }

        public static T HideBookHover<T>() where T : FrameworkElement, new() {
            return HideBookHover<T>(false);
        }

        public static T HideBookHover<T>(bool forceHide) where T : FrameworkElement, new() {
            var bookTray = RegionView.GetMainRegion();
            var hover = bookTray.Views.Where(view => view is T).FirstOrDefault() as T;

            // Unless forced, a hover under the mouse stays open, so the pointer can move onto it.
            // The hover is never created here; the result is null if none exists.
            if (hover != null &&
                (!hover.IsMouseOver || forceHide)) {
                VisualStateManager.GoToState(hover, BookHoverUtility.HoverStates.HideHover.ToString(), true);
                hover.DataContext = null;

            }

            return hover;
        }
    }

}
