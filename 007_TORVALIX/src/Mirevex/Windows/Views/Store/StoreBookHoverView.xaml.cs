/*
 * Displays a book on hover through its own StoreBookHoverViewModel, created in the constructor as
 * DataContext. The Book property forwards to that view model; if DataContext is replaced by
 * anything else, reading returns null and setting is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using TORVALIX;
using TORVALIX.Data;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class StoreBookHoverView : ApplicationView
    {
        public Book Book
        {
            get
            {
                if (DataContext != null && DataContext is StoreBookHoverViewModel)
                {
                    return (DataContext as StoreBookHoverViewModel).Book;
                }
                return null;

            }
            set
            {
                if (DataContext != null && DataContext is StoreBookHoverViewModel)
                {
                    (DataContext as StoreBookHoverViewModel).Book = value;
                }
            }
        }

        public StoreBookHoverView()
        {
            // Makes the control take its template from the theme style keyed by this type.
            DefaultStyleKey = typeof(StoreBookHoverView);

            DataContext = new StoreBookHoverViewModel();
        }
    }
}
