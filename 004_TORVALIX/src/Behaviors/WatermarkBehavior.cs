using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Behaviors
{
    /// <summary>
    /// Shows a hint as the text of an empty TextBox while it has no focus. The hint is the text
    /// itself, so text equal to Value counts as empty; it is taken away when the box gets focus.
    /// </summary>
    public class WatermarkBehavior
    {
        private readonly Control _control;
        private string _value;

        public WatermarkBehavior(Control control)
        {
            _control = control;
            _control.GotFocus += OnGotFocus;
            _control.LostFocus += OnLostFocus;
        }

        /// <summary>
        /// The hint. A box that is empty or shows the old hint shows the new one, unless it has
        /// focus.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                var textBox = _control as TextBox;
                bool showsHint = textBox != null && (textBox.Text.Length == 0 || textBox.Text == _value);
                _value = value;
                if (showsHint && !textBox.IsKeyboardFocusWithin)
                {
                    textBox.Text = _value;
                }
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = _control as TextBox;
            if (textBox != null && !string.IsNullOrEmpty(_value) && textBox.Text == _value)
            {
                textBox.Text = string.Empty;
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = _control as TextBox;
            if (textBox != null && textBox.Text.Length == 0)
            {
                textBox.Text = _value;
            }
        }
    }
}
