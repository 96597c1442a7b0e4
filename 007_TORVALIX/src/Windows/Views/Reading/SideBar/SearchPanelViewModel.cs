/*
 * Runs a word-sequence search of the current document structure on a BackgroundWorker and exposes
 * the hits as a bindable list. Setting CurrentQuery stops any running search, clears the results,
 * splits the query on spaces and starts the worker. The worker walks the parts and searches only
 * the paginated ones. It takes parts announced by PartPaginatedMessage first, and sends each hit
 * back to the UI thread, where it is appended to SearchResults. Stop must run before the structure
 * is replaced or a new search starts, since the worker reads _structure, _searchedParts and
 * _paginatedParts while it runs.
 */
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Configuration;
using TORVALIX.Windows.Views;
using Microsoft.Practices.ServiceLocation;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Windows.Controls;
using System.Linq;
using System.Threading;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    /// <summary>
    /// ViewModel for search panel view.
    /// </summary>
    public class SearchPanelViewModel : ApplicationViewModel, IEventSink<DocumentStructureReadyMessage>, IEventSink<PaginationInvalidatedMessage>, IEventSink<PartPaginatedMessage>
    {
        /// <summary>
        /// A single worker is reused for every query; CurrentQuery and DocumentStructure call Stop
        /// first, so only one run is active at a time.
        /// </summary>
        private readonly BackgroundWorker _searchWorker;
        /// <summary>
        /// Set whenever SearchWorkerDoWork returns, on every path. Stop waits on it while a
        /// cancelled search winds down.
        /// </summary>
        private readonly AutoResetEvent _resetEvent = new AutoResetEvent(false);

        private IDocumentStructure _structure;
        private SearchEntry _selectedSearchResult;
        private string _searchMessage = "";
        private string _currentQuery;
        private int _searchProgress = 0;
        private DateTime _searchStart;
        /// <summary>
        /// Filled by HandleEvent(PartPaginatedMessage) and drained by the worker, which searches
        /// queued parts before falling back to index order.
        /// </summary>
        private Queue<int> _paginatedParts = new Queue<int>();

        /// <summary>
        /// One flag per part, recreated at the start of each run; the worker keeps looping while
        /// any flag is false.
        /// </summary>
        private bool[] _searchedParts;

        /// <summary>
        /// Captured by the first SearchResultsLoadedCommand call and used to put focus on the first
        /// hit in accessible mode.
        /// </summary>
        private ListBox _searchResultsListBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPanelViewModel" /> class.
        /// </summary>
        public SearchPanelViewModel()
        {
            // The subscriptions made here are undone in Release.
            EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            EventAggregator.Subscribe<DocumentStructureReadyMessage>(this);
            EventAggregator.Subscribe<PaginationInvalidatedMessage>(this);
            EventAggregator.Subscribe<PartPaginatedMessage>(this);

            SearchResults = new BookLocationCollection<SearchEntry>();

            // RunWorkerAsync is called from CurrentQuery on the UI thread, so ProgressChanged and
            // RunWorkerCompleted are raised back on that thread and can touch SearchResults and
            // bound properties directly.
            _searchWorker = new BackgroundWorker();
            _searchWorker.WorkerSupportsCancellation = true;
            _searchWorker.WorkerReportsProgress = true;
            _searchWorker.DoWork += SearchWorkerDoWork;
            _searchWorker.ProgressChanged += SearchWorkerProgressChanged;
            _searchWorker.RunWorkerCompleted += SearchWorkerRunWorkerCompleted;
        }

        /// <summary>
        /// Gets or sets the event aggregator.
        /// </summary>
        /// <value>The event aggregator.</value>
        private IEventAggregator EventAggregator { get; set; }
        
        private void SearchWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The worker sends two kinds of report: a hit, with percentage -1 and a SearchEntry as
            // state, or a finished part, with a real percentage and null state.
            if (e.UserState != null)
            {
                var result = (SearchEntry)e.UserState;

                SearchResults.Add(result);
                // ResultsCount is computed from SearchResults, so its change has to be raised by
                // hand after each add.
                NotifyPropertyChanged(() => ResultsCount);
            }

            // A value of -1 marks a hit-only report and leaves the progress bar where it was.
            if (e.ProgressPercentage > -1)
            {
                this.SearchProgress = e.ProgressPercentage;
            }
        }

        private void SearchWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs for finished, cancelled and invalid runs alike, so the panel always ends at 100
            // percent and in the not-loading state.
            this.SearchMessage = string.Empty;
            this.SearchProgress = 100;
            NotifyPropertyChanged(() => ResultsCount);
            this.NotifyStateChanged("NotLoading", true);
            // The count text refresh and, in accessible mode, focus on the first hit are deferred
            // through Execute.EndOfMessageLoop; focus waits a further 100 ms through
            // AnimationHelper.Delay.
            Execute.EndOfMessageLoop(() =>
            {
                NotifyPropertyChanged(() => SearchResultsCount);

                if (UserSettings.Instance.EnableAccessibleMode)
                {
                    var delay = TimeSpan.FromMilliseconds(100);

                    AnimationHelper.Delay(delay, () =>
                    {
                        // MoveCurrentToFirst returns false for an empty list, so focus does not
                        // move when there are no hits.
                        if (_searchResultsListBox.Items.MoveCurrentToFirst())
                        {
                            _searchResultsListBox.Focus();

                            // The ListBoxItem container is focused as well, so keyboard focus
                            // lands on the first row and not only on the list.
                            var listBoxItem = _searchResultsListBox.ItemContainerGenerator.ContainerFromItem(_searchResultsListBox.Items.CurrentItem) as ListBoxItem;
                            if (listBoxItem != null)
                            {
                                listBoxItem.Focus();
                            }
                        }
                    });
                 }
            });
        }

        /// <summary>
        /// Chooses the hit to jump to: the only hit, else the first hit starting at or after the
        /// reader's current position, else the last hit. With hits starting at 5, 20 and 40, a
        /// position of 10 gives 20 and a position of 50 gives 40.
        /// </summary>
        private void GoToSearchResult()
        {
            if (SearchResults.Count == 0)
            {
                return;
            }

            SearchEntry result;

            if (SearchResults.Count == 1)
            {
                result = SearchResults[0];
            }
            else
            {
                var documentSourceProvider = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
                var current = documentSourceProvider.DocumentSource.DocumentSettings.CurrentPosition;
                // FirstOrDefault returns the earliest qualifying hit in collection order, or null
                // when every hit lies before the current position.
                var next = SearchResults.Where(resultEntry => resultEntry.Range.Start >= current).FirstOrDefault();
                if (next == null)
                {
                    result = SearchResults.Last();
                }
                else
                {
                    result = next;
                }
            }

            // Outside accessible mode the setter already navigates; the selection message below is
            // published in every mode.
            SelectedSearchResult = result;
            EventAggregator.Publish(new AddSelectionMessage(result.Range));
        }

        /// <summary>
        /// The worker body runs off the UI thread. It needs a BackgroundWorker sender, a string[]
        /// argument and a structure; if any is missing nothing is searched, but _resetEvent is
        /// still set at the end.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Background worker uses exceptions for flow control")]
        private void SearchWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            bool isValid = true;

            var searchBackgroundWorker = sender as BackgroundWorker;

            isValid &= !(searchBackgroundWorker == null);

            var queryWords = e.Argument as string[];

            isValid &= !(queryWords == null);

            isValid &= !(DocumentStructure == null);

            if (isValid)
            {
                // mark parts that need to be search as unsearched
                _searchedParts = Enumerable.Repeat(false, DocumentStructure.PartCount).ToArray();

                // Parts queued before this run are dropped here; the in-order fallback still
                // reaches them.
                _paginatedParts.Clear();

                // A part that is not yet paginated keeps its false flag, so the loop keeps coming
                // back to it until it becomes paginated or the run is cancelled.
                while (_searchedParts.Any(b => !b))
                {
                    // Cancellation is checked per part, per block and per match, so Stop's wait
                    // stays short.
                    if (searchBackgroundWorker.CancellationPending || e.Cancel)
                    {
                        e.Cancel = true;
                        break;
                    }

                    // get the first part that has not been searched
                    int partIndex;
                    
                    if (_paginatedParts.Count > 0)
                    {
                        // prioritize searching parts once they have been paginated
                        partIndex = _paginatedParts.Dequeue();
                    }
                    else
                    {
                        // search in order
                        partIndex = Array.FindIndex(_searchedParts, b => !b);
                    }

                    // FindIndex gives -1 only when no false flag remains, which ends the loop.
                    if (partIndex == -1)
                    {
                        break;
                    }

                    // A part is searched only once it is paginated, since each hit gets its page
                    // index from GetPageIndex.
                    if (DocumentStructureHelper.IsPartPaginated(_structure, partIndex))
                    {
                        var partInfo = _structure.GetPartInfo(partIndex);

                        foreach (var block in partInfo.Blocks)
                        {
                            if (searchBackgroundWorker.CancellationPending || e.Cancel)
                            {
                                e.Cancel = true;
                                break;
                            }

                            // words is a working copy that is trimmed from the front after each
                            // hit.
                            var words = block.Words.Select(w => w.Word).ToArray();

                            // search the block
                            int index = 0;

                            // Counts the words trimmed off the front, so hit positions stay
                            // relative to the whole block.
                            int totalAdditionalWordsSearched = 0;

                            // Trace for block words a b c a b d and query a b: the first match at
                            // index 0 gives words 0 to 2, the offset becomes 2 and words becomes c
                            // a b d; the next match at index 1 gives words 3 to 5, the offset
                            // becomes 5 and words becomes d; then IndexOf returns a negative value
                            // and the loop ends.
                            while (index >= 0 || words.Length == 0)
                            {
                                if (searchBackgroundWorker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    break;
                                }

                                index = KmpSearch.IndexOf(words, queryWords);

                                if (index < 0)
                                {
                                    break;
                                }

                                var start = new TextPosition(partIndex, block.BlockIndex, totalAdditionalWordsSearched + index, 0);
                                var end = new TextPosition(partIndex, block.BlockIndex, totalAdditionalWordsSearched + index + queryWords.Length, 0);

                                var range = new TextRange(start, end);

                                // The context is up to ten words taken from the trimmed array
                                // starting at the hit, so it never includes text before the match.
                                string contextualString = string.Join(" ", words.Skip(index).Take(10));

                                var pageIndex = DocumentStructureHelper.GetPageIndex(_structure, range.Start);
                                var result = new SearchEntry(range, contextualString, pageIndex);

                                var numSearchedWords = index + queryWords.Length;
                                totalAdditionalWordsSearched += numSearchedWords;

                                words = words.Skip(numSearchedWords).ToArray();
                                // The -1 percentage tells SearchWorkerProgressChanged to add the
                                // hit without moving the progress bar.
                                searchBackgroundWorker.ReportProgress(-1, result);
                            }
                        }

                        // Progress is the index of the part just searched over the part count,
                        // floored: part 3 of 8 gives 37. It follows the position of the part, not
                        // the number of parts done.
                        searchBackgroundWorker.ReportProgress((int)Math.Floor(((double)partIndex / (double)_structure.PartCount) * 100.0), null);

                        _searchedParts[partIndex] = true;
                    }
                }
            }

            // Signals Stop on every path out of the method.
            _resetEvent.Set();
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="publishedEvent">The published event.</param>
        public void HandleEvent(DocumentStructureReadyMessage publishedEvent)
        {
            // The DocumentStructure setter calls Stop again and clears the results; the current
            // query is not run again on the new structure.
            Stop();

            DocumentStructure = publishedEvent.DocumentStructure;
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="paginationInvalidatedMessage">The publishedd event.</param>
        public void HandleEvent(PaginationInvalidatedMessage paginationInvalidatedMessage)
        {
            // Refreshes the page numbers of existing hits for the repaginated part instead of
            // running the search again.
            UpdatePageNumbers(paginationInvalidatedMessage.PartIndex);
        }

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="partPaginatedMessage">The publishedd event.</param>
        public void HandleEvent(PartPaginatedMessage partPaginatedMessage)
        {
            // Runs on the UI thread while the worker may be dequeuing; the worker takes this part
            // next.
            _paginatedParts.Enqueue(partPaginatedMessage.PartIndex);
        }

        private void UpdatePageNumbers(int modifiedPartIndex)
        {
            // Without a structure there are no hits to refresh.
            if (_structure != null)
            {
                SearchResults.UpdatePageNumbers(_structure, modifiedPartIndex);
            }
        }

        /// <summary>
        /// Gets the collection of search results.
        /// </summary>
        /// <value>The search results.</value>
        public BookLocationCollection<SearchEntry> SearchResults { get; private set; }

        /// <summary>
        /// Gets or sets the currently selected search entry.
        /// </summary>
        /// <value>The selected search result.</value>
        public SearchEntry SelectedSearchResult
        {
            get
            {
                return _selectedSearchResult;
            }
            set
            {
                _selectedSearchResult = value;
                NotifyPropertyChanged(() => SelectedSearchResult);

                // In accessible mode, selecting only moves within the list and navigation waits
                // for KeyboardEnterCommand; otherwise the reader jumps to a valid hit and
                // highlights it.
                if (!UserSettings.Instance.EnableAccessibleMode && value != null)
                {
                    var range = value.Range;
                    if (range.IsValid)
                    {
                        EventAggregator.Publish(
                          new GoToPositionMessage(value.Range.Start) { IsSearchNavigation = true });
                        EventAggregator.Publish(
                          new AddSelectionMessage(value.Range));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the search message.
        /// </summary>
        /// <value>The search message.</value>
        public string SearchMessage
        {
            get
            {
                return _searchMessage;
            }

            set
            {
                _searchMessage = value;
                NotifyPropertyChanged(() => SearchMessage);
            }
        }

        /// <summary>
        /// Gets or sets the search progress percentage.
        /// </summary>
        /// <value>The search progress.</value>
        public int SearchProgress
        {
            get
            {
                return _searchProgress;
            }

            set
            {
                _searchProgress = value;
                NotifyPropertyChanged(() => SearchProgress);
            }
        }

        /// <summary>
        /// Gets or sets the document structure to search.
        /// </summary>
        /// <value>The document structure.</value>
        internal IDocumentStructure DocumentStructure
        {
            get
            {
                return _structure;
            }
            set
            {
                // The search is stopped before the swap so the worker does not read a structure
                // that is being replaced; hits from the old structure are then cleared.
                Stop();
                _structure = value;
                SearchResults.Clear();
            }
        }

        /// <summary>
        /// Gets the quantity of search results
        /// </summary>
        /// <value>The count of search results.</value>
        public int ResultsCount
        {
            get
            {
                return SearchResults.Count;
            }
        }

        /// <summary>
        /// Gets the text for the results count.
        /// </summary>
        /// <value>The search results count.</value>
        public string SearchResultsCount
        {
            get
            {
                if (SearchResults != null)
                {
                    // The localized template receives the count as its first format argument; the
                    // null branch below formats 0 the same way.
                    return string.Format(LocalizedStrings.Lookup("book_search_results"), SearchResults.Count);
                }

                return string.Format(LocalizedStrings.Lookup("book_search_results"), 0);
            }
        }

        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>The query.</value>
        public string CurrentQuery
        {
            get
            {
                return _currentQuery;
            }

            set
            {
                _currentQuery = value;
                // Stop must finish before RunWorkerAsync, which throws InvalidOperationException
                // on a busy BackgroundWorker.
                Stop();
                SearchResults.Clear();
                NotifyPropertyChanged(() => ResultsCount);

                // A null or empty query leaves the results cleared and the panel idle, without
                // starting the worker.
                if (string.IsNullOrEmpty(_currentQuery))
                {
                    NotifyStateChanged("NotLoading", true);
                    SearchMessage = "";
                }
                else
                {
                    NotifyStateChanged("Loading", true);
                    SearchMessage = "Searching...";
                    _searchStart = DateTime.Now;
                    // Splitting on single spaces gives the ordered word sequence matched against
                    // block words; consecutive spaces produce empty entries that become part of
                    // that sequence.
                    _searchWorker.RunWorkerAsync(_currentQuery.Split(' '));
                }
            }
        }

        /// <summary>
        /// Gets the search results loaded command.
        /// </summary>
        /// <value>The search results loaded command.</value>
        public ICommand SearchResultsLoadedCommand
        {
            get
            {
                // A new RelayCommand is built on each get.
                return new RelayCommand((param) =>
                {
                    // Only the first list box passed in is kept.
                    if (_searchResultsListBox == null)
                    {
                        _searchResultsListBox = param as ListBox;
                    }
                });
            }
        }

        /// <summary>
        /// Gets the keyboard return key command for when a user presses the return key while focused
        /// </summary>
        /// <value>The keyboard return key command.</value>
        public ICommand KeyboardEnterCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Does the navigation that the SelectedSearchResult setter skips in accessible
                    // mode.
                    if (UserSettings.Instance.EnableAccessibleMode && SelectedSearchResult != null)
                    {
                        var range = SelectedSearchResult.Range;

                        if (range.IsValid)
                        {
                            EventAggregator.Publish(new GoToPositionMessage(SelectedSearchResult.Range.Start) { IsSearchNavigation = true });
                            EventAggregator.Publish(new AddSelectionMessage(SelectedSearchResult.Range));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Unregisters event handlers to enable garbage collection.
        /// </summary>
        public override void Release()
        {
            // Stop runs first, so any running search finishes winding down while its handlers are
            // still attached.
            Stop();

            if (_searchWorker != null)
            {
                // Only DoWork is detached; ProgressChanged and RunWorkerCompleted stay wired.
                _searchWorker.DoWork -= SearchWorkerDoWork;
            }

            EventAggregator.Unsubscribe<DocumentStructureReadyMessage>(this);
            EventAggregator.Unsubscribe<PaginationInvalidatedMessage>(this);
            EventAggregator.Unsubscribe<PartPaginatedMessage>(this);

            base.Release();
        }

        /// <summary>
        /// Stop any in-progress search, safely allowing the document structure
        /// to be disposed.
        /// </summary>
        public void Stop()
        {
            // The worker stops at its next CancellationPending check. IsBusy clears only when its
            // completion has run on this thread, so the dispatcher is pumped until then; a new
            // search can then start without the worker being busy.
            if (_searchWorker.IsBusy && _searchWorker.WorkerSupportsCancellation)
            {
                _searchWorker.CancelAsync();
                while (_searchWorker.IsBusy)
                {
                    // The 10 ms timeout keeps the loop rechecking IsBusy even if the signal comes
                    // late or was left over from an earlier run.
                    _resetEvent.WaitOne(10);
                    // The empty Invoke at Background priority lets queued higher-priority work run
                    // first, including RunWorkerCompleted, which is what clears IsBusy.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                }
            }

            // Raised even when nothing was running; CurrentQuery switches to Loading right after
            // for a new search.
            NotifyStateChanged("NotLoading", true);
        }
    }
}
