/*
 * Static helpers that show or hide a view element inside a container, and that find views among a
 * panel's children by exact runtime type. Show and Hide turn a NavigationTransition and a
 * direction into a call to Slide, ScaleIn, ScaleOut or an AnimationHelper fade. Hide mirrors the
 * slide transitions so that the entering and leaving views get offsets that run the same way.
 * Destroy disposes an element and detaches it from its panel after a delay. GetView returns the
 * first child whose type is exactly T, or else a new unattached instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TORVALIX.Windows.Media.Animation;

namespace TORVALIX.Navigation
{
    public class ViewHelper
    {
        /// <summary> 
        /// Shows a view element
        /// </summary>        
        /// <param name="container">The container element in which the view item is animating</param>
        /// <param name="element">The element to control the animation of</param>
        /// <param name="transition">The transition animation to show the view item with</param>
        /// <param name="direction">The navigation direction of the visibility change</param>
        public static void Show(FrameworkElement container, FrameworkElement element, NavigationTransition transition, NavigationDirection direction)
        {
            // Any transition not listed below falls to the default fade-in.
            switch (transition)
            {
                default:
                    AnimationHelper.FadeIn(element);
                    break;
                case NavigationTransition.Scale:
                    // Scale passes true for every direction other than Forward. ScaleIn then fades
                    // the element in after a short delay.
                    ScaleIn(element, direction != NavigationDirection.Forward);
                    break;
                case NavigationTransition.None:
                    element.Visibility = Visibility.Visible;
                    element.Opacity = 1.0;
                    break;
                case NavigationTransition.SlideRight:
                    // An entering view must never get Back offsets, because Slide would move it
                    // out and collapse it. For that reason Back is treated as Forward here.
                    if (direction == NavigationDirection.Back)
                    {
                        direction = NavigationDirection.Forward;
                    }

                    // The element is made visible before the slide starts, so it is drawn while
                    // its offset animates.
                    element.Visibility = Visibility.Visible;
                    Slide(container, element, transition, direction);
                    break;
                case NavigationTransition.SlideLeft:
                    if (direction == NavigationDirection.Back)
                    {
                        direction = NavigationDirection.Forward;
                    }

                    element.Visibility = Visibility.Visible;
                    Slide(container, element, transition, direction);
                    break;
            }
        }

        /// <summary> 
        /// Hides a view element
        /// </summary>
        /// <param name="container">The container element in which the view item is animating</param>
        /// <param name="element">The element to control the animation of</param>
        /// <param name="transition">The transition animation to hide the view item with</param>
        /// <param name="direction">The navigation direction of the visibility change</param>
        public static void Hide(FrameworkElement container, FrameworkElement element, NavigationTransition transition, NavigationDirection direction)
        {
            switch (transition)
            {
                default:
                    AnimationHelper.FadeOut(element);
                    break;
                case NavigationTransition.Scale:
                    // The literal false selects the (bool, bool) overload, not the (bool, double)
                    // one. The element is therefore faded out but left in the tree.
                    ScaleOut(element, direction != NavigationDirection.Forward, false);
                    break;
                case NavigationTransition.None:
                    // None hides the element at once and leaves its opacity at zero, so a later
                    // None Show has to restore both values.
                    element.Visibility = Visibility.Collapsed;
                    element.Opacity = 0.0;
                    break;
                case NavigationTransition.SlideRight:
                    // Hiding uses the opposite slide with Back. For example, a SlideRight
                    // navigation shows the new view with offsets (-width, 0) and hides the old one
                    // with (0, +width).
                    transition = NavigationTransition.SlideLeft;
                    direction = NavigationDirection.Back;
                    Slide(container, element, transition, direction);
                    break;
                case NavigationTransition.SlideLeft:
                    transition = NavigationTransition.SlideRight;
                    direction = NavigationDirection.Back;
                    Slide(container, element, transition, direction);
                    break;
            }
        }

        private static void Slide(FrameworkElement container, FrameworkElement element, NavigationTransition transition, NavigationDirection direction)
        {
            // An existing TranslateTransform is reused so that repeated slides animate the same
            // transform. Any other RenderTransform, such as one left by ScaleIn or ScaleOut, is
            // replaced.
            var translation = element.RenderTransform as TranslateTransform;

            if (translation == null)
            {
                translation = new TranslateTransform();
                element.RenderTransform = translation;
            }

            // With a zero container width there is no distance to slide. The element keeps its
            // current offset, and on a Back slide it is not collapsed.
            if (container.ActualWidth == 0 || container.ActualWidth == Double.NaN)
            {
                return;
            }

            // SlideLeft uses the offsets +width and 0, and SlideRight uses -width and 0. Forward
            // passes the width first, while Back passes it second and collapses the element after
            // the same 300 ms.
            if (transition == NavigationTransition.SlideLeft)
            {
                if (direction == NavigationDirection.Forward)
                {
                    AnimationHelper.Translate(translation, true, container.ActualWidth, 0, TimeSpan.FromMilliseconds(300));
                }
                else
                {
                    AnimationHelper.Translate(translation, true, 0, container.ActualWidth, TimeSpan.FromMilliseconds(300));
                    AnimationHelper.Delay(TimeSpan.FromMilliseconds(300), () => element.Visibility = Visibility.Collapsed);
                }
            }
            else
            {
                if (direction == NavigationDirection.Forward)
                {
                    AnimationHelper.Translate(translation, true, container.ActualWidth * -1, 0, TimeSpan.FromMilliseconds(300));
                }
                else
                {
                    AnimationHelper.Translate(translation, true, 0, container.ActualWidth * -1, TimeSpan.FromMilliseconds(300));
                    AnimationHelper.Delay(TimeSpan.FromMilliseconds(300), () => element.Visibility = Visibility.Collapsed);
                }
            }
        }

        public static void ScaleOut(FrameworkElement element, bool toLarge)
        {
            ScaleOut(element, toLarge, false);
        }

        public static void ScaleOut(FrameworkElement element, bool toLarge, bool destroy)
        {
            // Any current RenderTransform is replaced, including a TranslateTransform from Slide.
            // A later Slide then creates a fresh one.
            var transform = new ScaleTransform(1, 1);

            element.RenderTransform = transform;
            element.RenderTransformOrigin = new Point(0.5, 0.5);

            AnimationHelper.FadeOut(element, 0.0, TimeSpan.FromMilliseconds(300));

            if (destroy)
            {
                // Removal is timed 50 ms after the 300 ms fade, so the element has faded out
                // before it is detached.
                Destroy(element, TimeSpan.FromMilliseconds(350));
            }
        }

        public static void ScaleOut(FrameworkElement element, bool destroy, double from)
        {
            var transform = new ScaleTransform(1, 1);

            element.RenderTransform = transform;
            element.RenderTransformOrigin = new Point(0.5, 0.5);

            // Here from is the fade duration in milliseconds. For example, from = 200 fades over
            // 200 ms and, when destroy is true, removes the element at 201 ms.
            AnimationHelper.FadeOut(element, 0.0, TimeSpan.FromMilliseconds(from));

            if (destroy)
            {
                Destroy(element, TimeSpan.FromMilliseconds(from + 1));
            }
        }

        public static void ScaleIn(FrameworkElement element, bool fromSmall)
        {
            // Opacity is set to zero first, so the element does not show at full opacity during
            // the 100 ms delay before the 300 ms fade-in.
            element.Opacity = 0;
            var transform = new ScaleTransform(1, 1);

            element.RenderTransform = transform;
            element.RenderTransformOrigin = new Point(0.5, 0.5);

            AnimationHelper.Delay(TimeSpan.FromMilliseconds(100), () => AnimationHelper.FadeIn(element, 1.0, TimeSpan.FromMilliseconds(300)));
        }

        public static void ScaleIn(FrameworkElement element, double From)
        {
            element.Opacity = 0;
            var transform = new ScaleTransform(1, 1);

            element.RenderTransform = transform;
            element.RenderTransformOrigin = new Point(0.5, 0.5);

            // From sets both the delay and the fade length. For example, From = 100 waits 100 ms
            // and then fades over 300 ms, so the element reaches full opacity at about 400 ms.
            AnimationHelper.Delay(TimeSpan.FromMilliseconds(From), () => AnimationHelper.FadeIn(element, 1.0, TimeSpan.FromMilliseconds(From + 200)));
        }

        public static void FadeOut(FrameworkElement element, bool destroy)
        {
            AnimationHelper.FadeOut(element);

            if (destroy)
            {
                // The element is removed 350 ms after the fade is started.
                Destroy(element, TimeSpan.FromMilliseconds(350));
            }
        }

        private static void Destroy(FrameworkElement element, TimeSpan timeSpan)
        {
            AnimationHelper.Delay(timeSpan, () =>
                {
                    // The element is disposed before it is detached. It is removed only when its
                    // Parent is a Panel; under any other parent it stays in place.
                    if (element is IDisposable)
                    {
                        ((IDisposable)element).Dispose();
                    }
                    var parentPanel = element.Parent as Panel;
                    if (parentPanel != null)
                    {
                        parentPanel.Children.Remove(element);
                    }
                });
        }

        public static bool IsViewCreated<T>(UIElementCollection children)
        {
            Type viewType = typeof(T);
            foreach (var child in children)
            {
                // Only an exact type match counts, so an instance of a class derived from T is not
                // found.
                if (child.GetType() == viewType)
                {
                    return true;
                }
            }
            return false;
        }

        public static T GetView<T>(UIElementCollection children)
        {
            var isCreated = false;
            // The created flag is discarded, so callers of this overload cannot tell a found view
            // from a new one.
            return GetView<T>(children, ref isCreated);
        }

        public static T GetView<T>(UIElementCollection children, ref bool isCreated)
        {
            // The flag is reset on entry, so a true value left over from an earlier call cannot
            // leak through when a view is found.
            isCreated = false;
            Type viewType = typeof(T);
            foreach (var child in children)
            {
                if (child.GetType() == viewType)
                {
                    return (T)child;
                }
            }
            isCreated = true;
            // The new instance is not added to children, so the caller has to insert it. T needs a
            // public parameterless constructor, or Activator throws.
            return Activator.CreateInstance<T>();
        }

        public static T GetViewNoCreate<T>(UIElementCollection children)
        {
            Type viewType = typeof(T);
            foreach (var child in children)
            {
                if (child.GetType() == viewType)
                {
                    return (T)child;
                }
            }
            // When T is a reference type, the result is null if no child matches.
            return default(T);
        }
    }
}
