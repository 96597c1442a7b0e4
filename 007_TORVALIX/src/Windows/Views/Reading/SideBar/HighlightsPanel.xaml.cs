/*
 * Declares a view whose constructor sets DefaultStyleKey to its own type, so the style keyed by
 * that type is applied.
 */
using TORVALIX.Data.Documents.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class HighlightView : ApplicationView
    {
        public HighlightView()
        {
            this.DefaultStyleKey = typeof(HighlightView);
        }
    }
}
