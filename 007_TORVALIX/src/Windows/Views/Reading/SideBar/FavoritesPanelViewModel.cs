/*
 * Shows the favorites of the open document, reading them from DocumentSettings fetched through the
 * service locator when the object is built. Picking an entry publishes a GoToPositionMessage
 * through the imported event aggregator. A later position change that was not preceded by such a
 * pick clears the selection. The sort preference kept in UserSettings orders the list by page or
 * by date, and collection changes raise the SortedBookmarks and Count notifications so bindings
 * re-read them.
 */
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Configuration;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    [Export]
    public class FavoritesPanelViewModel : ApplicationViewModel
    {
        private readonly DocumentSettings _documentSettings;
        
        private FavoriteEntry _currentEntry;
        /// <summary>
        /// Set by CurrentEntry when a jump is published. OnCurrentPositionChanged then skips
        /// clearing once and resets the flag.
        /// </summary>
        private bool _ignoreNextPositionChange;

        /// <summary>
        /// The Favorites collections
        /// </summary>
        public FavoriteCollection Favorites
        {
            get { return _documentSettings.Favorites; }
        }

        [Import]
        public IEventAggregator Messaging { get; set; }

        public FavoriteEntry CurrentEntry
        {
            get { return _currentEntry; }
            set
            {
                _currentEntry = value;
                if (_currentEntry != null)
                {
                    // The flag is set before publishing, so the next position change keeps the
                    // selection. Assigning null publishes nothing and leaves the flag alone.
                    _ignoreNextPositionChange = true;
                    this.Messaging.Publish(new GoToPositionMessage(value.Position));
                }
                this.NotifyPropertyChanged(() => CurrentEntry);
            }
        }

        public int Count
        {
            // Counted by enumerating the collection on each read.
            get { return Favorites.Count(); }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => this.DeleteFavorite(param as FavoriteEntry));
            }
        }

        public FavoritesPanelViewModel()
        {
            // Requires a DocumentSourceProvider with a document source to be registered when the
            // view model is built.
            _documentSettings = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<DocumentSourceProvider>().DocumentSource.DocumentSettings;
            _documentSettings.CurrentPositionChanged += OnCurrentPositionChanged;

            this.Favorites.CollectionChanged +=
                (s, e) =>
                {
                    // Raised by name, so the sorted view and the count are both re-read after any
                    // add or remove.
                    this.NotifyPropertyChanged("SortedBookmarks");
                    this.NotifyPropertyChanged("Count");
                };
        }

        public override void Release()
        {
            base.Release();
            // Detaches the position handler so this instance no longer reacts to position changes.
            _documentSettings.CurrentPositionChanged -= OnCurrentPositionChanged;
        }

        private void DeleteFavorite(FavoriteEntry favorite)
        {
            // Removal goes through the favorites manager, and the resulting collection change
            // refreshes the list and count.
            this._documentSettings.FavoritesManager().Remove(favorite);
        }


        #region Sorting

        public SortType SelectedSort
        {
            get { return UserSettings.Instance.FavoritesSortPreference; }
            set
            {
                UserSettings.Instance.FavoritesSortPreference = value;
                this.NotifyPropertyChanged("SelectedSort");
                // SortedBookmarks is raised with the preference because it recomputes its order
                // from it.
                this.NotifyPropertyChanged("SortedBookmarks");
            }
        }

        public IEnumerable<SortType> SortTypes
        {
            get
            {
                // Only date and page are offered for selection.
                return new[] { SortType.Date, SortType.Page };
            }
        }

        public IEnumerable<FavoriteEntry> SortedBookmarks
        {
            get
            {
                // Page sorts by position ascending and Date by creation newest first. Any other
                // value returns the collection unsorted.
                if (this.SelectedSort == SortType.Page)
                    return Favorites.OrderBy(n => n.Position);
                else if (this.SelectedSort == SortType.Date)
                    return Favorites.OrderByDescending(n => n.Created);
                return Favorites;
            }
        }

        #endregion

        private void OnCurrentPositionChanged(object sender, EventArgs e)
        {
            // The flag is reset every time, so it suppresses exactly one position change.
            if (!_ignoreNextPositionChange)
            {
                this.CurrentEntry = null;
            }
            _ignoreNextPositionChange = false;
        }
    }

}
