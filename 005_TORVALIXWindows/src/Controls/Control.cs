/*
 * Base control that routes Loaded and SizeChanged into overridable methods, offers a typed
 * template-part lookup, and registers dependency properties whose every change calls the owning
 * instance's OnDependencyPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TORVALIX.Windows.Controls
{
    public class Control : System.Windows.Controls.Control
    {
        public Control()
        {
            SizeChanged += OnResized;
            Loaded += OnLoaded;
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnResized(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns null when no part has that name or the part is not a T.
        /// </summary>
        protected T GetTemplateChild<T>(string name, bool required = true) where T : FrameworkElement
        {
            var templateChild = GetTemplateChild(name) as T;

            return templateChild;
        }

        /// <summary>
        /// Subclasses register properties through this so one override of
        /// OnDependencyPropertyChanged handles changes to all of them.
        /// </summary>
        protected static DependencyProperty RegisterDependencyProperty(string name, Type propertyType, Type ownerType,
                                                                       object defaultValue)
        {
            return DependencyProperty.Register(name, propertyType, ownerType,
                                               new PropertyMetadata(defaultValue, OnHandleDependencyPropertyChanged));
        }

        /// <summary>
        /// Objects that are not of this Control type are ignored, so no other class receives these
        /// changes.
        /// </summary>
        private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is Control)
            {
                var control = (Control) obj;
                control.OnDependencyPropertyChanged(e);
            }
        }

        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the base event but forwards to it, so subscribers attach to the same underlying
        /// event.
        /// </summary>
        public new event MouseButtonEventHandler MouseDoubleClick
        {
            add { base.MouseDoubleClick += value; }
            remove { base.MouseDoubleClick -= value; }
        }
    }
}
