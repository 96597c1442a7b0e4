/*
 * Declares the contract of the book detail view model. It covers the imported store, library,
 * dialog, application and message services, and book data such as reviews, rating, formats and
 * related books. It has commands for buying, downloading, deleting, early return, the cart and
 * toggling details, and Initialize, Load and Release methods. It also restates the public members
 * of DependencyObject, so callers can reach property storage and dispatcher checks through the
 * interface.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TORVALIX.Mirevex.Windows.Views.Shared
{
    public interface IBookDetailViewModel
    { 
        /// <summary>
        /// Import marks each service reference as a MEF dependency to be supplied when the part is
        /// composed.
        /// </summary>
        [Import]
        TORVALIX.Models.Primitives.IStoreModel StoreModelRef { get; set; }

        [Import]
        TORVALIX.Models.Primitives.ILibraryModel LibraryModelRef { get; set; }

        [Import]
        TORVALIX.Windows.Views.Shared.IDialogViewModel DialogViewModelRef { get; set; }

        [Import]
        ApplicationModel ApplicationModelRef { get; set; }

        [Import]
        TORVALIX.Windows.Controls.IMessageDialog MessageDialogRef { get; set; }

        /// <summary>
        /// Settable factory that turns a book into the object used as its purchase view.
        /// </summary>
        Func<Data.Book, object> NewPurchaseView { get; set; }

        string AudioType { get; }

        /// <summary>
        /// Nullable, so having no rating stays distinct from a rating of zero.
        /// </summary>
        double? AverageRating { get; }

        Data.Book Book { get; set; }

        System.Collections.ObjectModel.ObservableCollection<Data.Review> Reviews { get; }

        System.Windows.Input.ICommand BuyBookCommand { get; }

        System.Windows.Input.ICommand AlreadyPurchasedDownloadCommand { get; }

        System.Windows.Input.ICommand DeleteCommand { get; }

        System.Windows.Input.ICommand EarlyReturnCommand { get; }

        string ContentType { get; }

        Data.Review FeaturedReview { get; }

        Data.SafeObservableCollection<Data.AlternateFormat> AvailableFormats { get; }

        /// <summary>
        /// Settable, so the view can change the selected format.
        /// </summary>
        Data.AlternateFormat CurrentFormat { get; set; }

        string AlreadyPurchasedMessage { get; }

        bool IsAvailableForDownload { get; }

        Point CartOffset { get; }

        System.Windows.Input.ICommand CartButtonLoadedCommand { get; }

        Point MessageOffset { get; }

        double FirstRowHeight { get; set; }

        bool HasRelatedBooks { get; }

        bool IsBookReviewed { get; }

        string Subject { get; }

        System.Windows.Input.ICommand ShoppingCartCommand { get; }

        Data.SafeObservableCollection<TORVALIX.Mirevex.Windows.Views.Store.StoreBookViewModel> RelatedBooks { get; }

        System.Windows.Input.ICommand RelatedBookClickedCommand { get; }

        System.Windows.Input.ICommand ToggleDetailsCommand { get; }

        System.Windows.Input.ICommand ToggleFeaturedReviewCommand { get; }

        string VideoType { get; }

        object PurchaseConfirmation { get; }
        
        /// <summary>
        /// The state is a name string, and the Changing and Changed hooks each take a state name.
        /// </summary>
        string CurrentState { get; }

        /// <summary>
        /// These members match DependencyObject's public API, so a class deriving from it already
        /// satisfies them.
        /// </summary>
        System.Windows.DependencyObjectType DependencyObjectType { get; }
        bool IsSealed { get; }
        System.Windows.Threading.Dispatcher Dispatcher { get; }
        void Initialize();
        void Load(object parameters);
        void Release();

        /// <summary>
        /// The two outcomes of a purchase: abandoned or finished.
        /// </summary>
        void CancelPurchase();
        void PurchaseCompleted();

        event TORVALIX.Windows.Views.LogicalStateChangedEventHandler CurrentStateChanged;
        void OnCurrentStateChanging(string stateName);
        void OnCurrentStateChanged(string stateName);
        void OnObscure();
        void OnReveal();
        void Dispose();
        /// <summary>
        /// Same signature as INotifyPropertyChanged's event, though this interface does not inherit
        /// it.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Restates object members that every implementation already has.
        /// </summary>
        bool Equals(object obj);
        int GetHashCode();
        object GetValue(System.Windows.DependencyProperty dp);
        void SetValue(System.Windows.DependencyProperty dp, object value);
        void SetCurrentValue(System.Windows.DependencyProperty dp, object value);
        void SetValue(System.Windows.DependencyPropertyKey key, object value);
        void ClearValue(System.Windows.DependencyProperty dp);
        void ClearValue(System.Windows.DependencyPropertyKey key);
        void CoerceValue(System.Windows.DependencyProperty dp);
        void InvalidateProperty(System.Windows.DependencyProperty dp);
        object ReadLocalValue(System.Windows.DependencyProperty dp);
        System.Windows.LocalValueEnumerator GetLocalValueEnumerator();
        /// <summary>
        /// As on DispatcherObject, CheckAccess returns whether the calling thread owns Dispatcher,
        /// and VerifyAccess throws if it does not.
        /// </summary>
        bool CheckAccess();
        void VerifyAccess();
    }
}
