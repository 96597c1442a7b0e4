/*
 * Declares a notes view that uses the style keyed by its own type and creates a new
 * NotesPanelViewModel as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class NotesPanelView : ApplicationView
    {
        public NotesPanelView()
        {
            this.DefaultStyleKey = typeof(NotesPanelView);
            this.DataContext = new NotesPanelViewModel();
        }
    }
}
