/*
 * Declares an empty view model for the library book hover view.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Library
{   
    public class LibraryBookHoverViewModel : ApplicationViewModel
    {
        public LibraryBookHoverViewModel()
        {
        }
    }
}
