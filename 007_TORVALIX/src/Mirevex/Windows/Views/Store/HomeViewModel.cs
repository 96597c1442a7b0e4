/*
 * Feeds the store home page with shuffled ads, featured books and up to three featured categories
 * of up to ten books each, all read from the imported store model. Initialize raises the
 * application busy flag, subscribes to the model's home-content and ads events and loads whatever
 * ads already exist. If no featured books are there yet, a one-shot ten-second timer clears the
 * busy flag. Either event handler disposes that timer, refreshes its bound properties and clears
 * busy, and the book getters build new collections on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Navigation;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    [Export]
    public class HomeViewModel : ApplicationViewModel
    {
        public List<Ad> Ads { get; set; }

        [Import]
        public Models.Primitives.IStoreModel StoreModelRef { get; set; }

        [Import]
        public ApplicationModel ApplicationModelRef { get; set; }

        public ICommand NavigateToAdContentCommand
        {
            get
            {
                // A null or non-Ad parameter is ignored; otherwise a copy of the ad is sent for
                // navigation, with its Name taken from the ad's Title.
                return new RelayCommand((param) =>
                    {
                        Ad ad = param as Ad;
                        if (ad == null)
                            return;

                        StoreViewModel.Instance.NavigateToAdContent(new Ad()
                        {
                            Name = ad.Title,
                            Description = ad.Description,
                            TargetType = ad.TargetType,
                            TargetValue = ad.TargetValue
                        });
                    });
            }
        }

        public ICommand NavigateToCatalogContentCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    try
                    {
                        // The parameter's text is the 0-based featured category index, so "1"
                        // opens the second category. A parse failure or a null parameter lands in
                        // the empty catch, and the command does nothing.
                        int index = int.Parse(param.ToString());

                        var category = StoreModelRef.FeaturedCategoriesToContent.ElementAtOrDefault(index);
                        // Only a category with a Key navigates, and it is sent as a Category
                        // target whose value is the category's Id.
                        if (category.Key != null)
                        {
                            StoreViewModel.Instance.NavigateToAdContent(new Ad()
                            {
                                Name = category.Key.Title,
                                TargetType = "Category",
                                TargetValue = category.Key.Id,
                                Category = new Category(category.Key.Id, category.Key.Title)
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public ObservableCollection<StoreBookViewModel> FeaturedBooks
        {
            get
            {
                // Returns null while the model has no featured books; otherwise each read wraps
                // every book in a new StoreBookViewModel.
                if (StoreModelRef.FeaturedBooks == null) return null;

                return new ObservableCollection<StoreBookViewModel>(
                    StoreModelRef.FeaturedBooks.Select(book => new StoreBookViewModel(book)));
            }
        }

        /// <summary>
        /// Titles are HTML-decoded for display, and a position with no category gives an empty
        /// string.
        /// </summary>
        public string FirstCategoryTitle { get { return HttpUtility.HtmlDecode(GetCategoryTitle(0)); } }

        public string SecondCategoryTitle { get { return HttpUtility.HtmlDecode(GetCategoryTitle(1)); } }

        public string ThirdCategoryTitle { get { return HttpUtility.HtmlDecode(GetCategoryTitle(2)); } }

        public ObservableCollection<StoreBookViewModel> FirstCategoryBooks { get { return GetCategoryBooks(0); } }

        public ObservableCollection<StoreBookViewModel> SecondCategoryBooks { get { return GetCategoryBooks(1); } }

        public ObservableCollection<StoreBookViewModel> ThirdCategoryBooks { get { return GetCategoryBooks(2); } }

        /// <summary>
        /// Gets the title of the category of the book to display in the specified position (0-based).
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private string GetCategoryTitle(int position)
        {
            // ElementAtOrDefault keeps a position past the end from throwing inside the lookup.
            // The title is returned only when the category has a book list.
            var category = StoreModelRef.FeaturedCategoriesToContent.ElementAtOrDefault(position);
            if (category.Value != null)
            {
                return category.Key.Title;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Gets the collection of books of the category to display in the specified position page (0-based).
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private ObservableCollection<StoreBookViewModel> GetCategoryBooks(int position)
        {
            var category = StoreModelRef.FeaturedCategoriesToContent.ElementAtOrDefault(position);
            // A category without books yields an empty collection rather than null, so bound lists
            // show nothing. Otherwise only its first ten books are wrapped.
            if (category.Value == null)
                return new ObservableCollection<StoreBookViewModel>();

            return new ObservableCollection<StoreBookViewModel>(category.Value.Take(10).Select(book => new StoreBookViewModel(book)));
        }

        /// <summary>
        /// A one-shot fallback timer that clears the busy flag; either content event or Release
        /// disposes it.
        /// </summary>
        private Timer _ServiceTimer;

        public override void Initialize()
        {
            // Busy is raised before anything loads. It stays set until featured books are found,
            // an event arrives or the timer fires.
            ApplicationModelRef.IsBusy = true;

            base.Initialize();

            StoreModelRef.HomeContentRetrieved += RecommendedBooksRetrieved;
            StoreModelRef.GetAdsCompleted += OnGetAdsCompleted;

            // With the ForceStoreCrash user setting on, Initialize throws here, after the event
            // subscriptions and before any ads load.
            if (UserSettings.Instance.ForceStoreCrash)
            {
                throw new Exception("Forcing a system crash to test smart assembly.");
            }

            LoadAds();

            // Content already in the model clears busy at once. Otherwise the timer is due in
            // 10000 ms with an infinite period, so it fires only once, ten seconds later.
            if (FeaturedBooks != null && FeaturedBooks.Count > 0)
                ApplicationModelRef.IsBusy = false;
            else
            {
                TimerCallback timerDelegate = new TimerCallback(BusyTimer);
                _ServiceTimer = new Timer(timerDelegate, null, 10000, Timeout.Infinite);
            }
        }

        public override void Release()
        {
            // Unsubscribing keeps the model's events from calling into this released view model.
            base.Release();
            if (_ServiceTimer != null) _ServiceTimer.Dispose();
            StoreModelRef.HomeContentRetrieved -= RecommendedBooksRetrieved;
            StoreModelRef.GetAdsCompleted -= OnGetAdsCompleted;
        }

        public override void OnObscure()
        {
            base.OnObscure();
        }

        private void OnGetAdsCompleted(object sender, GetAdsCompletedEventArgs e)
        {
            // Ads arriving first also stop the fallback timer; the shuffled list is then rebuilt
            // and busy is cleared.
            if (_ServiceTimer != null) _ServiceTimer.Dispose();

            LoadAds();

            ApplicationModelRef.IsBusy = false;
        }

        /// <summary>
        /// Adds Ads objects from the Model object to the ViewModel's Ad collection in a random order.
        /// </summary>
        private void LoadAds()
        {
            // Without model ads, the current list is left as it is and no change is raised.
            if (StoreModelRef.Ads == null) return;

            if (Ads == null)
                Ads = new List<Ad>();
            else
                Ads.Clear();

            // Ads are drawn without replacement from a copy of the model's list. For A, B, C,
            // drawing index 1 takes B and leaves A, C; drawing 0 then takes A, and C comes last,
            // giving B, A, C.
            Random random = new Random(Environment.TickCount);
            List<Ad> adList = new List<Ad>(StoreModelRef.Ads);
            while (adList.Count > 0)
            {
                int adIndex = random.Next(0, adList.Count);
                Ads.Add(adList.ElementAt(adIndex));
                adList.RemoveAt(adIndex);
            }

            NotifyPropertyChanged(() => Ads);
        }

        /// <summary>
        /// Notifies that the featured books and the featured categories have changed.
        /// </summary>
        private void RecommendedBooksRetrieved(object sender, EventArgs e)
        {
            // After this, all seven home bindings re-read their getters, which rebuild their
            // collections from the model.
            if (_ServiceTimer != null) _ServiceTimer.Dispose();

            NotifyPropertyChanged(() => FeaturedBooks);
            NotifyPropertyChanged(() => FirstCategoryBooks);
            NotifyPropertyChanged(() => SecondCategoryBooks);
            NotifyPropertyChanged(() => ThirdCategoryBooks);

            NotifyPropertyChanged(() => FirstCategoryTitle);
            NotifyPropertyChanged(() => SecondCategoryTitle);
            NotifyPropertyChanged(() => ThirdCategoryTitle);
            ApplicationModelRef.IsBusy = false;
        }

        private void BusyTimer(object stateInfo)
        {
            // Clears busy even when no content has arrived. This runs on a thread-pool thread, ten
            // seconds after Initialize.
            ApplicationModelRef.IsBusy = false;

            if (_ServiceTimer != null) _ServiceTimer.Dispose();
        }
    }
}
