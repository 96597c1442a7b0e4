using System.Windows;
using TORVALIX.Mirevex.Windows.Views.Reading;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Reading.SideBar;

namespace TORVALIX.KeyCommandHandlers
{
    internal partial class ReadingViewKeyHandler
    {
        /// <summary>
        /// Play only publishes a message and SelectAll needs the main window. Copy needs the
        /// registered element to be templated by an ApplicationView whose DataContext is a
        /// ReadingViewModel; the side bar tabs need that and a SideBarViewModel DataContext on the
        /// element itself.
        /// </summary>
        protected override bool CanExecute(KeyCombination keyCombination)
        {
            switch (keyCombination)
            {
                case KeyCombination.Play:
                    return true;
                case KeyCombination.SelectAll:
                    return Application.Current.MainWindow is IMirevexMainWindow;
                default:
                    var view = RegisteredElement == null ? null : RegisteredElement.TemplatedParent as ApplicationView;
                    return view != null && view.DataContext is ReadingViewModel &&
                        (keyCombination == KeyCombination.CopyToClipboard || RegisteredElement.DataContext is SideBarViewModel);
            }
        }
    }
}
