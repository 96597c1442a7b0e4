/*
 * Wraps a store Book for display. It provides a localized read-aloud description and a command
 * that either adds a free book to the library or opens the book's detail dialog.
 */
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.Models;
using TORVALIX.Navigation;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class StoreBookViewModel : ApplicationViewModel
    {
        public Book Book { get; set; }

        public string ReadAloud
        {
            get
            {
                // The localized format receives the title, author and user price string, in that
                // order. Book must be set, or this getter throws.
                return string.Format(LocalizedStrings.Lookup("acc_book_description_format"),
                    Book.Title, Book.Author, Book.UserPriceString);
            }
        }        

        public ICommand ShowBookDetailCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    if (Book is FreeBook)
                    {
                        LibraryModel.Instance.Add(Book as FreeBook);
                        ApplicationModel.Current.Navigation.Navigate((new NavigationItem<LibraryView>()));    
                    }
                    else
                    {
                        DialogViewModel.Instance.Navigate((new NavigationItem<BookDetailView>(Book, true)));
                    }
                });
            }
        }

        public StoreBookViewModel(Book book)
        {
            Book = book;
        }

        public override void Load(object parameters)
        {
            base.Load(parameters);
            // A parameter that is not a Book leaves Book null.
            Book = parameters as Data.Book;
        }
    }
}
