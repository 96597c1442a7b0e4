/*
 * Library header view model that adds nothing to ApplicationViewModel beyond an empty constructor.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using TORVALIX.MEF;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class LibraryHeaderViewModel : ApplicationViewModel
    {
        public LibraryHeaderViewModel()
        {
        }
    }
}
