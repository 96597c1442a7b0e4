/*
 * Attached IsFocused property that gives an element keyboard focus when its value becomes true.
 * The change callback casts the target to UIElement, so attaching it to anything else throws, and
 * it defers the focus calls through a task onto the element's dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uie = (UIElement)d;
            if ((bool)e.NewValue)
            {
                // BeginInvoke queues focus to run after the dispatcher's current work. Setting
                // false does nothing, so focusing the element a second time needs a false in
                // between, because the callback fires only when the value changes.
                Task.Factory.StartNew(() => uie.Dispatcher.BeginInvoke(new Action(() =>
                {
                    uie.Focus();

                    Keyboard.Focus(uie);
                })));
            }
        }
    }
}
