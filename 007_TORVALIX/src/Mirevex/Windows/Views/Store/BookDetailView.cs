/*
 * A store book detail view whose view model is composed through MEF. The ViewModelInstance setter
 * makes the imported model the DataContext. It also gives the model the current library and a
 * factory that builds a PurchaseConfirmationView for a book. When the template is applied, the
 * view passes its CartButton element to the model's CartButtonLoadedCommand.
 */
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Windows.Views;
using TORVALIX.Data;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class BookDetailView
        : ApplicationView
    {
        #region Constructors
        /// <summary>
        /// Simple constructor
        /// </summary>
        public BookDetailView()
        {
            this.DefaultStyleKey = typeof(BookDetailView);
            // The import setter runs during this call, so DataContext is already set when
            // OnApplyTemplate reads ViewModelInstance.
            MEF.CompositionInitializer.SatisfyImports(this);
        }
        #endregion

        /// <summary>
        /// Hands the template's cart button to the view model, which measures the cart position
        /// from it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GetTemplateChild returns null when the template has no CartButton, and the command
            // then receives null.
            ViewModelInstance.CartButtonLoadedCommand.Execute(GetTemplateChild("CartButton"));
        }

        /// <summary>
        /// NonShared creation gives each view its own view model instance.
        /// </summary>
        [System.ComponentModel.Composition.Import(RequiredCreationPolicy = System.ComponentModel.Composition.CreationPolicy.NonShared)]
        public TORVALIX.Mirevex.Windows.Views.Shared.BookDetailViewModel ViewModelInstance
        {
            // Reads DataContext, so replacing DataContext elsewhere changes this value or makes it
            // null.
            get => this.DataContext as TORVALIX.Mirevex.Windows.Views.Shared.BookDetailViewModel;
            set
            {
                this.DataContext = value;
                (this.DataContext as TORVALIX.Mirevex.Windows.Views.Shared.BookDetailViewModel).LibraryModelRef = ApplicationModel.Current.Library;
                // Each call creates a new confirmation view and loads it with the book and the
                // view model current at call time, not necessarily the one set here.
                value.NewPurchaseView =
                    (book) =>
                    {
                        var purchaseConfirmationView = MEF.ExportFactory<PurchaseConfirmationView>.CreateExport().Value;
                        purchaseConfirmationView.Load(new object[] { book, ViewModelInstance });
                        return purchaseConfirmationView;
                    };
            }
        }
    }
}
