using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// Represents a button that is styled as a hyperlink.
    /// </summary>
    public class HyperlinkButton : Button
    { 
        /// <summary>
        /// Static constructor runs once, before any HyperlinkButton is created.
        /// </summary>
        static HyperlinkButton()
        {
            // Uses the theme style keyed to HyperlinkButton instead of the Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HyperlinkButton), new FrameworkPropertyMetadata(typeof(HyperlinkButton)));
        }
    }
}
