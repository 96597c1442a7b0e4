/*
 * Defines a templated library header control that gives itself a new LibraryHeaderViewModel as its
 * data context when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class LibraryHeaderView : ApplicationView
    {
        public LibraryHeaderView()
            : base()
        {
            DefaultStyleKey = typeof(LibraryHeaderView);
            DataContext = new LibraryHeaderViewModel();
        }
    }
}
