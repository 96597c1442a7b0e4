/*
 * Wraps a library book for display, relays its change notifications, and turns its download
 * progress events into progress values, status text and announcements. The Book setter subscribes
 * to the book's PropertyChanged and DownloadProgressChange events, so later changes arrive through
 * Book_PropertyChanged and OnDownloadProgressChange. The read command either opens the reading
 * view or starts a download after a silent login. Download failures go back through the
 * IShowYesNoDialog set by the view: a Yes answer restarts the download, and anything else cancels
 * it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace TORVALIX.Mirevex.Windows.Views.Library
{
    public class LibraryBookViewModel : TORVALIX.Windows.Views.ApplicationViewModel
    {
        private TORVALIX.Data.LibraryBook _book;
        private Point _bookOpenPoint;
        private string _announcement;
        private string _readStringAloud;
        private double _downloadProgress;
        private bool _downloadProgressIsIndeterminate;
        private string _downloadProgressText;
        private DateTime _downloadStartTime;
        /// <summary>
        /// Set on the first DownloadingBook event and never cleared, so AutomaticDownloadStarted
        /// fires at most once per view model.
        /// </summary>
        private bool _hasDownloadStarted;
        /// <summary>
        /// Raised on the first DownloadingBook event of a download that this view model did not
        /// start itself.
        /// </summary>
        public event EventHandler AutomaticDownloadStarted;

        /// <summary>
        /// Starts true, so any download the book reports counts as automatic until StartDownloading
        /// clears the flag.
        /// </summary>
        private bool _isAutomaticDownload = true;

        /// <summary>
        /// The book must not be null, because UpdateReadStringAloud reads its properties at once.
        /// The progress text is set to the loading label before any progress event arrives.
        /// </summary>
        public LibraryBookViewModel(TORVALIX.Data.LibraryBook book)
        {
            Book = book;
            UpdateReadStringAloud();
            DownloadProgressText = "reading_view_loading".Lookup();
        }

        public TORVALIX.Data.LibraryBook Book
        {
            get 
            {
                return _book;
            }
            private set
            {
                // Unhooks the old book before hooking the new one, so a replaced book no longer
                // drives this view model. Assigning the same book again does nothing.
                if (_book != value)
                {
                    if (_book != null)
                    {
                        _book.PropertyChanged -= Book_PropertyChanged;
                        _book.DownloadProgressChange -= OnDownloadProgressChange;
                    }
                    _book = value;
                    if (_book != null)
                    {
                        _book.PropertyChanged += Book_PropertyChanged;
                        _book.DownloadProgressChange += OnDownloadProgressChange;
                    }
                    NotifyPropertyChanged(() => Book);
                    // IsLocal is derived from the book, so it is raised together with Book.
                    NotifyPropertyChanged(() => IsLocal);
                }
            }
        }

        public Point BookOpenPoint
        {
            get
            {
                return _bookOpenPoint;
            }
            set
            {
                _bookOpenPoint = value;
                NotifyPropertyChanged(() => BookOpenPoint);
            }
        }

        /// <summary>
        /// A page change refreshes the three page-derived properties, and a status change rewrites
        /// the accessible description. Any other name is forwarded only if this class has a
        /// property of that name, such as IsNew or IsDownloading.
        /// </summary>
        private void Book_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage")
            {
                NotifyPropertyChanged(() => BookReadingProgress);
                NotifyPropertyChanged(() => HasStartedReading);
                NotifyPropertyChanged(() => CurrentPagePlusOne);
            }
            else if(e.PropertyName == "Status")
            {
                // Statuses not listed here leave ReadStringAloud unchanged.
                switch(Book.Status)
                {
                    case TORVALIX.Data.BookStatus.DownloadNeeded:
                        ReadStringAloud = string.Format("acc_library_book_ready_to_download".Lookup(), Book.Title, Book.Author);
                        break;
                    case TORVALIX.Data.BookStatus.Ready:
                        ReadStringAloud = string.Format("acc_library_book_ready_to_read".Lookup(), Book.Title, Book.Author);
                        break;
                    case TORVALIX.Data.BookStatus.Downloading:
                        ReadStringAloud = string.Format("acc_library_book_downloading".Lookup(), Book.Title, Book.Author);
                        break;
                    case TORVALIX.Data.BookStatus.Error:
                        ReadStringAloud = string.Format("acc_library_book_unavailable".Lookup(), Book.Title, Book.Author);
                        break;
                }
            }
            else if (this.GetType().GetProperties().Any(p => p.Name == e.PropertyName))
            {
                // Raised under the same name, so bindings to the matching view-model property read
                // it again from the book.
                NotifyPropertyChanged(e.PropertyName);
            }
        }

        /// <summary>
        /// Each get builds a new RelayCommand, and these commands keep no state of their own.
        /// </summary>
        public System.Windows.Input.ICommand DeleteCommand
        {
            get { return new RelayCommand(DeleteBook); }
        }

        public System.Windows.Input.ICommand ReadCommand
        {
            // Opens a local, readable book unless it is an expired loan, or else starts a download
            // when the book allows one. A book that is neither readable nor downloadable does
            // nothing.
            get { return new RelayCommand((param) => 
                {
                    if (IsLocal && CanRead)
                    {
                        // Check to see if book is a loaner and has expired                        
                        if (Book.BookTransaction == TORVALIX.Data.BookTransaction.Loan && Book.OnLoanExpiration <= DateTime.Now)
                        {
                            // An expired loan stops here with an alert, before any navigation.
                            TORVALIX.Windows.Controls.MessageDialog.Alert("book_read_title".Lookup(), "loaner_period_expired".Lookup());
                            return;
                        }
                        ApplicationModel.Current.Navigation.Navigate(new TORVALIX.Navigation.NavigationItem<TORVALIX.Mirevex.Windows.Views.Reading.ReadingView>(this.Book));

                        // When the command parameter is an element, its top-left corner in window
                        // coordinates becomes BookOpenPoint. For example, an element placed 120
                        // pixels right and 40 pixels down in its window gives (120, 40).
                        if (param is FrameworkElement)
                        {
                            // Any exception from finding the window or from the transform is
                            // swallowed, and BookOpenPoint keeps its previous value.
                            try
                            {
                                var element = param as FrameworkElement;
                                var treeTransform = element.TransformToVisual(Window.GetWindow(element));
                                var rootElementRender = treeTransform.Transform(new Point(0, 0));
                                BookOpenPoint = rootElementRender;
                            }
                            catch
                            { }
                        }
                    }
                    else if(Book.CanDownload)
                    {
                        StartDownloading();
                    }
                }); }
        }
        
        public System.Windows.Input.ICommand CancelDownloadCommand
        {
            // Passes cancellation straight to the book without touching this view model's progress
            // fields.
            get { return new RelayCommand((param) => { Book.CancelDownload(); }); }
        }

		public System.Windows.Input.ICommand ShowBookDetailCommand
		{
			// Opens the book detail view in the shared dialog instead of the main navigation.
			get { return new RelayCommand((param) => { TORVALIX.Windows.Views.Shared.DialogViewModel.Instance.Navigate(new TORVALIX.Navigation.NavigationItem<TORVALIX.Mirevex.Windows.Views.Shared.BookDetailView>(Book)); }); }
		}
			
		

		/// <summary>
		/// Status text updated at each download stage. StartDownloading and BookReady set it to a
		/// single space rather than an empty string.
		/// </summary>
		public string Announcement
        {
            get
            {
                return _announcement;
            }
            set
            {
                if (_announcement != value)
                {
                    _announcement = value;
                    NotifyPropertyChanged(() => Announcement);
                }
            }
        }

        /// <summary>
        /// Accessible description of the book's state, set at construction by UpdateReadStringAloud
        /// and again on each Status change.
        /// </summary>
        public string ReadStringAloud
        {
            get
            {
                return _readStringAloud;
            }
            set
            {
                if (_readStringAloud != value)
                {
                    _readStringAloud = value;
                    NotifyPropertyChanged(() => ReadStringAloud);
                }
            }
        }

        /// <summary>
        /// Pre-ordered books count as local even when Book.IsLocal is false, which also changes the
        /// description chosen by UpdateReadStringAloud.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return Book.IsLocal || Book.BookTransaction == TORVALIX.Data.BookTransaction.PreOrder;
            }
        }

        /// <summary>
        /// These pass-through properties refresh through the name forwarding in
        /// Book_PropertyChanged. IsDownloading and CanRead are also raised directly when a download
        /// completes or the book becomes ready.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return Book.IsNew;
            }
        }

        public bool IsUnavailable
        {
            get
            {
                return Book.IsUnavailable;
            }
        }

        public bool CanDownload
        {
            get
            {
                return Book.CanDownload;
            }
        }

        public bool IsDownloading
        {
            get
            {
                return Book.IsDownloading;
            }
        }

        public bool CanRead
        {
            get
            {
                return Book.CanRead;
            }
        }

        /// <summary>
        /// Percentage scaled by 100 from the fraction in each DownloadingBook event, and set to 100
        /// when the book becomes ready.
        /// </summary>
        public double DownloadProgress
        {
            get
            {
                return _downloadProgress;
            }
            private set
            {
                if (_downloadProgress != value)
                {
                    _downloadProgress = value;
                    NotifyPropertyChanged("DownloadProgress");
                }
            }
        }

        /// <summary>
        /// True during the converting, book-info and license stages, where there is no percentage.
        /// False again once byte progress resumes or a download is started.
        /// </summary>
        public bool DownloadProgressIsIndeterminate
        {
            get
            {
                return _downloadProgressIsIndeterminate;
            }
            private set
            {
                if (_downloadProgressIsIndeterminate != value)
                {
                    _downloadProgressIsIndeterminate = value;
                    NotifyPropertyChanged("DownloadProgressIsIndeterminate");
                }
            }
        }

        public string DownloadProgressText
        {
            get
            {
                return _downloadProgressText;
            }
            private set
            {
                if (_downloadProgressText != value)
                {
                    _downloadProgressText = value;
                    NotifyPropertyChanged("DownloadProgressText");
                }
            }
        }

        /// <summary>
        /// Stamped when a download is started from this view model; progress events do not update
        /// it.
        /// </summary>
        public DateTime DownloadStartTime
        {
            get
            {
                return _downloadStartTime;
            }
            set
            {
                if (_downloadStartTime != value)
                {
                    _downloadStartTime = value;
                    NotifyPropertyChanged("DownloadStartTime");
                }
            }
        }

        /// <summary>
        /// Adds one to CurrentPage so the page being read is counted. For example, CurrentPage 4 of
        /// 10 pages gives (5 × 100) / 10 = 50. Returns 0 when the book has no pages.
        /// </summary>
        public double BookReadingProgress
        {
            get
            {
                return _book.TotalPages > 0 ? (((_book.CurrentPage + 1) * 100) / _book.TotalPages) : 0;
            }
        }

        /// <summary>
        /// True only once past the first page; page 0 counts as not started.
        /// </summary>
        public bool HasStartedReading
        {
            get
            {
                return _book.CurrentPage > 0;
            }
        }

        public int CurrentPagePlusOne
        {
            get
            {
                return _book.CurrentPage + 1;
            }
        }

        /// <summary>
        /// Set by the owning view. When it is null, a download error cancels the download without
        /// asking.
        /// </summary>
        public IShowYesNoDialog ShowYesNoDialog { get; set; }

        /// <summary>
        /// Removes a leading localized prefix (the book_sort_the lookup) from the title, matching
        /// without regard to case. The rest is returned untrimmed, and the result is null when
        /// there is no book.
        /// </summary>
        public string SortableTitle
        {
            get
            {
                if (Book == null)
                {
                    return null;
                }
                string locPrefix = "book_sort_the".Lookup();
                if (Book.Title.StartsWith(locPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    return Book.Title.Substring(locPrefix.Length);
                }
                else
                {
                    return Book.Title;
                }
            }
        }

        /// <summary>
        /// Proceeds only after a successful silent login. It marks the download as user-started so
        /// AutomaticDownloadStarted is not raised, resets the progress fields and the start time,
        /// then hands off to the book, whose events drive the rest.
        /// </summary>
        private void StartDownloading()
        {
            if (SilentLogin())
            {
                _isAutomaticDownload = false;
                DownloadProgressText = "reading_view_loading".Lookup();
                DownloadProgress = 0;
                DownloadProgressIsIndeterminate = false;
                DownloadStartTime = DateTime.Now;
                Announcement = " ";
                Book.StartDownloading();
            }
        }

        /// <summary>
        /// Tries to log in with the current user when not already logged in, and shows any login
        /// exception as an alert on the UI thread. The result comes from checking IsLoggedIn again,
        /// not from whether an exception occurred.
        /// </summary>
        private bool SilentLogin()
        {
            if (!TORVALIX.Security.LoginHelper.Instance.IsLoggedIn)
            {
                try
                {
                    TORVALIX.Models.AuthenticationModel.Current.Login(TORVALIX.Models.AuthenticationModel.Current.CurrentUser);
                }

                catch (Exception ex)
                {
                    Execute.OnUIThread(() => (System.Windows.Application.Current as TORVALIX.Windows.Controls.IMirevexApplication).Alert(ex.Message));
                }

                if (!TORVALIX.Security.LoginHelper.Instance.IsLoggedIn)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles each download stage reported by the book; stages not listed here are ignored.
        /// </summary>
        private void OnDownloadProgressChange(object sender, TORVALIX.IO.DownloadProgressEventArgs e)
        {
            switch (e.State)
            {
                case TORVALIX.IO.DownloadProgressState.DownloadingBook:
                    // Fires AutomaticDownloadStarted only on the first DownloadingBook event of a
                    // download this view model did not start, and only when something is
                    // subscribed.
                    if (!_hasDownloadStarted && _isAutomaticDownload && AutomaticDownloadStarted != null)
                    {
                        AutomaticDownloadStarted(this, EventArgs.Empty);
                    }
                    // The event carries a fraction: 0.456 becomes DownloadProgress 45.6, and the
                    // announcement is built from the rounded value 46.
                    DownloadProgress = e.ProgressPercentage.Value * 100;
                    DownloadProgressIsIndeterminate = false;
                    Announcement = string.Format("acc_library_book_percent_progress".Lookup(), Math.Round(e.ProgressPercentage.Value * 100));
                    DownloadProgressText = "acc_library_downloading".Lookup();
                    _hasDownloadStarted = true;
                    break;
                
                // Stages without a byte count switch the bar to indeterminate and announce the
                // stage text itself.
                case TORVALIX.IO.DownloadProgressState.ConvertingBook:
                    DownloadProgressText = "download_overlay_converting".Lookup();
                    DownloadProgressIsIndeterminate = true;
                    Announcement = DownloadProgressText;
                    break;

                case TORVALIX.IO.DownloadProgressState.GettingBookInfo:
                    DownloadProgressText = "license_acquisition_checking_license".Lookup();
                    DownloadProgressIsIndeterminate = true;
                    Announcement = DownloadProgressText;
                    break;

                case TORVALIX.IO.DownloadProgressState.GettingBookLicense:
                    DownloadProgressText = "license_acquisition_acquiring_license".Lookup();
                    DownloadProgressIsIndeterminate = true;
                    Announcement = DownloadProgressText;
                    break;

                // Runs on completion with or without an error; the book's flags have changed, so
                // IsDownloading and CanRead are raised. PlayReady errors are neither logged nor
                // shown here. Any other error is logged and offered as a retry prompt through the
                // dispatcher.
                case TORVALIX.IO.DownloadProgressState.Download_Complete:
                    NotifyPropertyChanged(() => IsDownloading);
                    NotifyPropertyChanged(() => CanRead);
                    if (e.Error != null && !(e.Error is TORVALIX.DRM.PlayReadyException))
                    {
                        TORVALIX.Diagnostics.LogHelper.WriteToLog(e.Error);
                        Dispatcher.BeginInvoke(new ShowErrorDialog(DownLoadError), e.Error.Message);
                    }
                    break;

                // On success the bar is pinned at 100 and the announcement is blanked.
                case TORVALIX.IO.DownloadProgressState.BookReady:
                    DownloadProgress = 100;
                    NotifyPropertyChanged(() => IsDownloading);
                    NotifyPropertyChanged(() => CanRead);
                    Announcement = " ";
                    break;
            };
        }

        /// <summary>
        /// Delegate type used to post DownLoadError through Dispatcher.BeginInvoke with the error
        /// message as its argument.
        /// </summary>
        public delegate void ShowErrorDialog(string sText);
        /// <summary>
        /// Queues the prompt on the dispatcher again. A Yes answer restarts the download through
        /// StartDownloading, including another silent login. Any other answer, or a missing dialog,
        /// cancels the book's download.
        /// </summary>
        private void DownLoadError(string error)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                if (ShowYesNoDialog != null)
                {
                    bool showDialog = ShowYesNoDialog.ShowDialog(error);
                    if (showDialog)
                    {
                        StartDownloading();
                        return;
                    }
                }
                
                Book.CancelDownload();
            }));
        }

        /// <summary>
        /// Builds the first accessible description. Pre-orders get the pre-order text with
        /// availability, and other local books get ready-to-read. Remote books get
        /// ready-to-download or unavailable, depending on the current connection.
        /// </summary>
        private void UpdateReadStringAloud()
        {
            if (IsLocal)
            {
                if (Book.BookTransaction == TORVALIX.Data.BookTransaction.PreOrder)
                {
                    ReadStringAloud = string.Format("acc_library_book_pre_order".Lookup(), Book.Title, Book.Author, Book.ProductAvailabilityDescription);
                }
                else
                {
                    ReadStringAloud = string.Format("acc_library_book_ready_to_read".Lookup(), Book.Title, Book.Author);
                }
            }
            else
            {
                if (TORVALIX.Net.ConnectionHelper.IsConnected)
                {
                    ReadStringAloud = string.Format("acc_library_book_ready_to_download".Lookup(), Book.Title, Book.Author);
                }
                else
                {
                    ReadStringAloud = string.Format("acc_library_book_unavailable".Lookup(), Book.Title, Book.Author);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation with a yes/no alert whose message depends on Book.IsLocal, which
        /// unlike the view-model IsLocal does not count pre-orders. On Yes it deletes through the
        /// library model and refreshes IsLocal; answering No changes nothing.
        /// </summary>
        private void DeleteBook(object x)
        {
            var alertTitle  = "library_book_remove_title".Lookup();
            var alertMessage = string.Empty;
            
            if (Book.IsLocal)
            {
                alertMessage = "library_book_remove_local_copy".Lookup();
            }
            else
            {
                alertMessage = "library_book_remove_permanently".Lookup();
            }

            if (TORVALIX.Windows.Controls.MessageDialog.AlertYesNo(alertTitle, alertMessage))
            {
                TORVALIX.Models.LibraryModel.Instance.Delete(Book);

                NotifyPropertyChanged(() => IsLocal);
            }
        }
    }
}
