/*
 * A tab whose header is a TextBox. The box is click-through until the tab gets focus, so the first
 * click selects the tab and then sends focus into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class TextBoxTab : TabItem
    {
        // Using a DependencyProperty as the backing store for TextBox.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextBoxProperty =
            DependencyProperty.Register("TextBox", typeof(TextBox), typeof(TextBoxTab), new PropertyMetadata(OnTextBoxSet));

        private static void OnTextBoxSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var that = d as TextBoxTab;
            var tb = e.NewValue as TextBox;
            if (that == null || tb == null)
                return;
            tb.IsHitTestVisible = false;
            that.Header = tb;
        }

        public TextBox TextBox
        {
            get { return (TextBox)GetValue(TextBoxProperty); }
            set { SetValue(TextBoxProperty, value); }
        }

        public TextBoxTab()
        {
            // Assumes TextBox has been set before the tab can receive focus.
            GotFocus += (s, e) => { TextBox.Focus(); TextBox.IsHitTestVisible = true; };
            LostFocus += (s, e) => { TextBox.IsHitTestVisible = false; };
        }
    }
}
