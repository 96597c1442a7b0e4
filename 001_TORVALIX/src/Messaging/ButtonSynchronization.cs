/*
 * Lets code check a RadioButton by name from anywhere. Setting the ButtonName attached property
 * registers the button in a static dictionary, and Synchronize later sets IsChecked on the
 * registered button. Both steps lock the same mutex. Entries are never removed, so registered
 * buttons stay referenced for the life of the process.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Messaging
{
    public class ButtonSynchronization
    {
        #region Fields

        private static readonly object _mutex = new object();
        private static readonly Dictionary<string, RadioButton> _buttons = new Dictionary<string, RadioButton>();
        public static readonly DependencyProperty ButtonNameProperty =
                DependencyProperty.RegisterAttached("ButtonName", typeof(string), typeof(ButtonSynchronization),
                new PropertyMetadata(null, _OnPropertyChanged));
                
        #endregion

        #region Methods

        private static void _OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            lock (_mutex)
            {
                var buttonId = e.NewValue?.ToString();
                // Only RadioButtons with a non-null name are kept, and the first button registered
                // under a name wins; a later button with the same name is ignored.
                if (d is RadioButton && buttonId != null && !_buttons.ContainsKey(buttonId))
                {
                    _buttons.Add(buttonId, (d as RadioButton));
                }
            }
        }

        /// <summary>
        /// An unknown name does nothing; setting IsChecked touches a WPF dependency property, so
        /// this must run on the button's thread.
        /// </summary>
        public static void Synchronize(string buttonName)
        {
            lock (_mutex)
            {
                if (_buttons.ContainsKey(buttonName))
                {
                    _buttons[buttonName].IsChecked = true;
                }
            }
        }

        #endregion

        #region Attached Properties

        public static void SetButtonName(UIElement element, string value)
        {
            element.SetValue(ButtonNameProperty, value);
        }

        public static string GetButtonName(UIElement element)
        {
            return (string) element.GetValue(ButtonNameProperty);
        }
        #endregion
    }
}
