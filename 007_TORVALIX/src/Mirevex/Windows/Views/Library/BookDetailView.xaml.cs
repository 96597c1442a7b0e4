/*
 * Library view for one book's details. The constructor sets its default style and asks composition
 * to fill its imports, which runs the ViewModelInstance setter with a new non-shared view model.
 * That setter makes the model the DataContext, gives it the application's library and gives it a
 * purchase view factory.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Windows.Views;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.MEF;
using TORVALIX.Data;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class BookDetailView : ApplicationView
    {
        public BookDetailView()
        {
            DefaultStyleKey = typeof(BookDetailView);
            CompositionInitializer.SatisfyImports(this);
        }

        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public BookDetailViewModel ViewModelInstance
        {
            set
            {
                this.DataContext = value;
                ((BookDetailViewModel)this.DataContext).LibraryModelRef = ApplicationModel.Current.Library;
                
                // Each call builds a fresh confirmation view and loads it with the book and the
                // view model read from DataContext at call time.
                value.NewPurchaseView = (book) =>
                {
                    var purchaseConfirmationView = MEF.ExportFactory<PurchaseConfirmationView>.CreateExport().Value;
                    purchaseConfirmationView.Load(new object[] { book, ViewModelInstance });

                    return purchaseConfirmationView;
                };
            }
            get { return DataContext as BookDetailViewModel; }
        }
    }
}
