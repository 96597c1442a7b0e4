using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// A password box (PasswordBox is sealed, so it is held as the content) that takes focus on
    /// a touch, so the touch keyboard opens for it. Password is not bindable; views pass the
    /// control itself as a command parameter.
    /// </summary>
    public class TouchEnabledPasswordBox : ContentControl
    {
        private readonly PasswordBox _passwordBox = new PasswordBox();

        /// <summary>
        /// Initializes a new instance of the <see cref="TouchEnabledPasswordBox"/> class.
        /// </summary>
        public TouchEnabledPasswordBox()
        {
            Content = _passwordBox;
            Focusable = false;
        }

        /// <summary>
        /// Gets or sets the password typed.
        /// </summary>
        public string Password
        {
            get { return _passwordBox.Password; }
            set { _passwordBox.Password = value; }
        }

        /// <summary>
        /// Focuses the inner box when touched.
        /// </summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            _passwordBox.Focus();
            e.Handled = true;
        }
    }
}
