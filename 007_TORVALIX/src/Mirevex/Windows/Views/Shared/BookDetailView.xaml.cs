/*
 * Shows a book's details in a view whose model arrives through a MEF import rather than being
 * created here. The constructor triggers the import, and the injected model gets the library and a
 * factory for purchase-confirmation views; on load, accessible mode keeps keyboard focus cycling
 * inside the view.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.MEF;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Shared {
    public class BookDetailView : ApplicationView {
        public BookDetailView() {
            DefaultStyleKey = typeof(BookDetailView);
            // SatisfyImports runs the ViewModelInstance setter below, so DataContext is already
            // set when construction finishes.
            CompositionInitializer.SatisfyImports(this);
        }

        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public BookDetailViewModel ViewModelInstance {
            get {
                return DataContext as BookDetailViewModel;
            }
            set {
                DataContext = value;
                this.ViewModelInstance.LibraryModelRef = ApplicationModel.Current.Library;

                // The factory reads ViewModelInstance each time it runs, so each call builds a new
                // confirmation view tied to whatever model is the DataContext at that moment.
                value.NewPurchaseView = new Func<Book, object>(book => {
                    var view = MEF.ExportFactory<PurchaseConfirmationView>.CreateExport();
                    view.Value.Load(new object[] { book, ViewModelInstance });
                    return view.Value;
                });
            }
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e) {
            base.OnLoaded(sender, e);

            if (UserSettings.Instance.EnableAccessibleMode) {
                KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
                KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Cycle);
            }
        }
    }
}
