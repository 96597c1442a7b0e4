/*
 * Holds the book shown by StoreBookHoverView, which creates this as its DataContext. Setting Book
 * raises a change notification, so bindings in the hover template refresh when another book is
 * assigned.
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
    public class StoreBookHoverViewModel : ApplicationViewModel
    {
        private enum HoverStates
        {
            ShowHover,
            HideHover
        }

        private Book _book;

        public Book Book
        {
            get
            {
                return _book;
            }
            set
            {
                _book = value;
                NotifyPropertyChanged(() => Book);

            }
        }

        public StoreBookHoverViewModel()
        {
        }
    }
}
