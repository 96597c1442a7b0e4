/*
 * Tracks one book in the user's library and derives its display status from whether it is local,
 * whether a download is running, its transaction type and network connectivity, raising
 * property-change notifications for data binding. Setting BookTransaction, IsLocal or IsArchived,
 * and starting or cancelling a download, all re-run UpdateStatus, which writes Status and IsNew.
 * StartDownloading creates a BookDownloader whose progress events flow through
 * Downloader_DownloadProgressChanged, which imports a finished file into the library cache and
 * reports the outcome through DownloadCompleted. Unload releases the package registered in
 * PackageStore for FilePath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TORVALIX.Diagnostics;
using TORVALIX.DRM;
using TORVALIX.IO;
using TORVALIX.Models;
using TORVALIX.Net;
using TORVALIX.Windows.Documents;
using TORVALIX.Windows.Media;

namespace TORVALIX.Data
{
    [Serializable]
     [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/TORVALIX.Data", IsNullable = false)]
    public class LibraryBook : Book, INotifyPropertyChanged
    {
        public LibraryBook()
        {
            // Status is computed here with IsLocal false and no downloader, so a fresh book is
            // Downloadable or Unavailable depending on connectivity and transaction, and IsNew
            // starts true.
            LastAccess = DateTime.MinValue;
            UpdateStatus();
        }
        
        public List<BookNote> Notes { get; set; }
        public KTextPointer ReadingPosition { get; set; }
        public DateTime Added { get; set; }
        public DateTime LastAccess { get; set; }
        public string FilePath { get; set; }
        public DateTime LastModified { get; set; }
        public string PackagerVersion { get; set; }
        private bool _isLocal;

        private bool _isArchived;
        private BookTransaction _bookTransaction;

        public BookTransaction BookTransaction
        {
            get { return _bookTransaction; }
            set
            {
                // XmlSerializer also goes through this setter, so deserializing a book recomputes
                // its status once the transaction is read.
                _bookTransaction = value;
                NotifyPropertyChanged("BookTransaction");
                UpdateStatus();
            }
        }

        public int BookDataVersion { get; set; }
        public DateTime? OnLoanExpiration { get; set; }
        public DateTime? PurchasedDate { get; set; }

        private BookStatus _status;
        [XmlIgnore]
        public BookStatus Status
        {
            get { return _status; }
            set
            {
                // Change notifications fire only on an actual change. IsLocal and the four flags
                // below are raised here because they are read by bindings; IsLocal's own setter
                // raises nothing, so listeners hear about it only when the recomputed Status
                // differs.
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("IsLocal");
                    NotifyPropertyChanged("Status");
                    NotifyPropertyChanged("IsUnavailable");
                    NotifyPropertyChanged("CanDownload");
                    NotifyPropertyChanged("IsDownloading");
                    NotifyPropertyChanged("CanRead");
                }
            }
        }

        [XmlIgnore]
        public bool IsUnavailable
        {
            get { return _status == BookStatus.Unavailable; }
        }

        [XmlIgnore]
        public bool CanDownload
        {
            get { return _status == BookStatus.Downloadable; }
        }

        [XmlIgnore]
        public bool IsDownloading
        {
            get { return _status == BookStatus.Downloading; }
        }

        [XmlIgnore]
        public bool CanRead
        {
            get { return _status == BookStatus.Readable; }
        }

        [XmlIgnore]
        public bool IsLocal
        {
            // Marked XmlIgnore, so it is not written by XmlSerializer and must be set again after
            // loading.
            get { return _isLocal; }
            set
            {
                _isLocal = value;
                UpdateStatus();
            }
        }

        [XmlIgnore]
        public bool IsArchived
        {
            get { return _isArchived; }
            set
            {
                // The value is only stored; UpdateStatus does not read it, so setting it just
                // re-runs the status computation.
                _isArchived = value;
                UpdateStatus();
            }
        }

        /// <summary>
        /// Handlers are excluded from binary serialization of the book.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        [field: NonSerialized]
        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChange;


        [XmlIgnore]
        public string DownloadUri { get; set; }

        private bool _isNew;
        [XmlIgnore]
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            private set
            {
                if (_isNew != value)
                {
                    _isNew = value;
                    NotifyPropertyChanged("IsNew");
                }
            }
        }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Priority order: local, then downloading, then online, else offline. For example, not
        /// local, no downloader, connected and Free gives Downloadable; the same book while
        /// pre-ordered gives Unavailable. A local book is Readable unless pre-ordered.
        /// </summary>
        private void UpdateStatus()
        {
            if (IsLocal)
            {
                if (BookTransaction != Data.BookTransaction.PreOrdered)
                {
                    Status = BookStatus.Readable;
                }
                else
                {
                    Status = BookStatus.Unavailable;
                }

                IsNew = false;
            }
            else if (_downloader != null)
            {
                Status = BookStatus.Downloading;
            }
            else if (ConnectionHelper.IsConnected)
            {
                if (BookTransaction != Data.BookTransaction.PreOrdered)
                {
                    Status = BookStatus.Downloadable;
                }
                else
                {
                    Status = BookStatus.Unavailable;
                }
            }
            else
            {
                Status = BookStatus.Unavailable;
            }

            // IsNew is therefore true for every non-local book and false for every local one after
            // each call.
            if (!IsLocal)
            {
                IsNew = true;
            }
        }

        private BookDownloader _downloader;
        public void StartDownloading()
        {
            // The downloader is assigned before UpdateStatus runs, which is what makes Status
            // become Downloading for a non-local book. The handler is attached before the download
            // starts so progress raised during the call is received.
            _downloader = new BookDownloader();
            _downloader.DownloadProgressChanged += Downloader_DownloadProgressChanged;

            // Only a book that is both free by transaction and free by source is fetched as an
            // EPUB; every other book goes through the DRM-aware Download with the current vault
            // settings.
            if (BookTransaction == Data.BookTransaction.Free && BookSourceType == Data.BookSourceType.Free)
            {
                _downloader.DownloadEpub(this);    
            }
            else
            {
                _downloader.Download(this, BookVaultSettings.Current);
            }

            UpdateStatus();
        }

        public void CancelDownload()
        {
            // Does nothing when no download is running. Otherwise it detaches the handler and
            // drops the downloader, so UpdateStatus falls back to Downloadable or Unavailable.
            if (_downloader != null)
            {
                _downloader.Cancel();
                _downloader.DownloadProgressChanged -= Downloader_DownloadProgressChanged;
                _downloader = null;
                UpdateStatus();
            }

        }

        public void Unload()
        {
            if (!String.IsNullOrEmpty(FilePath))
            {
                // new Uri requires an absolute path or URI; a relative FilePath makes the
                // constructor throw.
                var package = System.IO.Packaging.PackageStore.GetPackage(new Uri(FilePath));
                if (package != null)
                {
                    // The package is removed from the store before it is closed, so no later
                    // lookup in the store returns a closed package.
                    System.IO.Packaging.PackageStore.RemovePackage(new Uri(FilePath));
                    package.Close();
                }
            }
        }

        private void Downloader_DownloadProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            // Every progress event is forwarded unchanged to the book's own listeners before any
            // state handling.
            if (DownloadProgressChange != null)
            {
                DownloadProgressChange(this, e);
            }

            BookDownloader downloader = (BookDownloader) sender;
            switch (e.State)
            {
                case DownloadProgressState.Completed:
                    // A PlayReadyException is not treated as a download failure; it falls through
                    // to the import path like a successful download.
                    if (e.Error != null && !(e.Error is PlayReadyException))
                    {
                        LogHelper.WriteToLog(e.Error);
                        _downloader = null;
                        UpdateStatus();
                        OnDownloadCompleted(
                            DownloadCompletedStatus.FailedToDownload,e.Error);
                    }
                    else
                    {
                        try
                        {
                            // Adds the downloaded file to the library cache; if that throws, the
                            // book stays non-local and reports FailedToImportXps with no exception
                            // attached.
                            LibraryCache.Instance.AddDownloadedBook(downloader.FileName,
                                                                                this);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteToLog(ex);
                            _downloader = null;
                            UpdateStatus();
                            OnDownloadCompleted(
                                DownloadCompletedStatus.FailedToImportXps, null);
                            break;
                        }

                        // Setting IsLocal already runs UpdateStatus while the downloader is still
                        // set, which is harmless because IsLocal is checked first; the second
                        // UpdateStatus runs after the downloader is cleared.
                        IsLocal = true;
                        IsNew = false;
                        _downloader = null;
                        UpdateStatus();

                        OnDownloadCompleted(
                            DownloadCompletedStatus.Succeeded, null);
                    }
                    break;
                case DownloadProgressState.Cancelled:
                    // Only the completion event is raised here; the downloader reference is
                    // cleared by CancelDownload, not by this branch.
                    OnDownloadCompleted(DownloadCompletedStatus.Cancelled, null);
                    break;
                case DownloadProgressState.Downloading:
                case DownloadProgressState.DownloadFinished:
                case DownloadProgressState.ConversionStarted:
                case DownloadProgressState.ConversionFinished:
                case DownloadProgressState.CheckingLocalStore:
                case DownloadProgressState.AcquiringLicense:
                    break;
            }
        }

        private void OnDownloadCompleted(DownloadCompletedStatus status, Exception error)
        {
            // The notification sound plays for Succeeded and FailedToImportXps, and stays silent
            // for cancellation and download failure.
            if (status != DownloadCompletedStatus.Cancelled && status != DownloadCompletedStatus.FailedToDownload)
            {
                SoundHelper.PlayNotify();
            }

            // Copying the delegate to a local keeps the null check and the invocation on the same
            // handler list.
            var downloadCompleted = DownloadCompleted;
            if (downloadCompleted != null)
            {
                var args = new DownloadCompletedEventArgs(status, error);
                downloadCompleted(this, args);
            }
        }

        /// <summary>
        /// Raises Book's PropertyChanged, the one event that bindings and the tile listen to.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            RaisePropertyChanged(name);
        }
    }

    /// <summary>
    /// Carries a download outcome to DownloadCompleted handlers. Error is set only for
    /// FailedToDownload; it is null on success, cancellation and import failure. Both values are
    /// fixed at construction.
    /// </summary>
    public class DownloadCompletedEventArgs : EventArgs
    {
        public DownloadCompletedEventArgs(DownloadCompletedStatus status, Exception error)
        {
            Status = status;
            Error = error;
        }

        public DownloadCompletedStatus Status { get; private set; }
        public Exception Error { get; private set; }
    }
}
