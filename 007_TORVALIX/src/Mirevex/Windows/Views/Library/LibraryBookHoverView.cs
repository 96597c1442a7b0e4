/*
 * Defines a templated hover control that exposes the book it shows through the Book dependency
 * property and gives itself a new, empty hover view model as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class LibraryBookHoverView : ApplicationView
    {
        public static DependencyProperty BookProperty = DependencyProperty.Register("Book", typeof(TORVALIX.Data.LibraryBook), typeof(LibraryBookHoverView));

        public TORVALIX.Data.LibraryBook Book
        {
            get { return (TORVALIX.Data.LibraryBook)GetValue(BookProperty); }
            set { SetValue(BookProperty, value); }
        }

        public LibraryBookHoverView()
            : base()
        {
            DefaultStyleKey = typeof(LibraryBookHoverView);
            // Set in the constructor, so each instance owns its own view model.
            DataContext = new LibraryBookHoverViewModel();
        }
    }
}
