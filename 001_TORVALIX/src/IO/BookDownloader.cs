/*
 * Downloads one book per instance on a BackgroundWorker and reports each stage through
 * DownloadProgressChanged, with every report also stored in CurrentState. Download asks the book
 * vault service for a download URL. It streams the file through DownloadCore to a .xps.part name,
 * renames it to .xps, and fetches a license when the XPS is encrypted and none is stored. Books
 * from any other source go through DownloadEpub, which streams straight to the final name. The
 * static CurrentDownloads list holds each running instance until its worker completes or Cancel is
 * called. The cancelRequest flag is shared between Cancel, the chunk loop and the completion
 * handlers, which delete the file when it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using TORVALIX.Data;
using TORVALIX.Windows.Controls;
using TORVALIX.Security;
using TORVALIX.Configuration;
using System.Management;
using System.Reflection;
using ObvoRa;
using TORVALIX.Net;
using TORVALIX.Models;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Diagnostics;
using System.Net;
using TORVALIX.IO.EbookIdentification;

namespace TORVALIX.IO
{
    /// <summary>
    /// Describes the current state of a book download.
    /// </summary>
    [Serializable]
    public class BookDownloader
    {
        /// <summary>
        /// Raised for every state change and for each chunk written; reports made from inside a
        /// worker's DoWork are raised on that worker thread, not on the thread that started the
        /// download.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Shared by all instances: Download adds this instance, and the worker's completion
        /// handler or Cancel removes it; a second Remove of the same instance does nothing.
        /// </summary>
        public static List<BookDownloader> CurrentDownloads { get; private set; }

        static BookDownloader()
        {
            CurrentDownloads = new List<BookDownloader>();
        }

        #region Properties

        /// <summary>
        /// Set by Cancel, by a failed vault response and by caught exceptions; DownloadCore checks
        /// it before each chunk, and the completion handlers use it to choose between deleting the
        /// file and reporting Completed. Download resets it to false at the start.
        /// </summary>
        private bool cancelRequest;
        public string FileName { get; private set; }
        public TORVALIX.Data.Book Book { get; set; }
        public DownloadProgressState CurrentState { get; set; }

        #endregion

        #region private methods

        /// <summary>
        /// Builds dir/name+extension, trimming the end of name so the first candidate path is at
        /// most 248 characters, then appends " (2)", " (3)" and so on until the path names no
        /// existing file. Example: a 260-character path has excess 12, so 12 characters are cut
        /// from name; if "Title.xps" exists the result is "Title (2).xps".
        /// </summary>
        private string pickFileName(DirectoryInfo dir, string name, string extension)
        {                       
            var fileName = Path.Combine(dir.FullName, name + extension);
            if (fileName.Length > 248)
            {
                var excess = fileName.Length - 248;
                name = name.Remove(name.Length - excess);
                fileName = Path.Combine(dir.FullName, name + extension);
            }

            if (!File.Exists(fileName)) return fileName;

            var num = 2;
            var attempt = fileName;
            do
            {
                attempt = Path.Combine(dir.FullName, name + " (" + num + ")" + extension);
                num++;

            } while (File.Exists(attempt));

            return attempt;
        }

        /// <summary>
        /// Deletes every *.xps.part file left anywhere under the library directory, the name
        /// Download writes to before renaming. It returns quietly when the directory is unset,
        /// missing or cannot be listed, and a file that cannot be deleted is skipped.
        /// </summary>
        public static void CleanUpFailedDownloads()
        {
            if (LibraryHelper.LibraryDirectory == null) return;
            if (!LibraryHelper.LibraryDirectory.Exists) return;

            FileInfo[] partFiles = null;
            try
            {
                partFiles = LibraryHelper.LibraryDirectory.GetFiles("*.xps.part", SearchOption.AllDirectories);
            }
            catch
            {
                return;
            }
            
            foreach(var partFile in partFiles)
            {
                try
                {
                    File.Delete(partFile.FullName);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Starts the download and returns at once, since the work runs on a BackgroundWorker. Book
        /// and cancelRequest are set and the instance is added to CurrentDownloads before the
        /// source check, so the DownloadEpub path shares them.
        /// </summary>
        public void Download(LibraryBook book, IBookVaultSettings bookVaultSettings)
        {
            this.Book = book;
            cancelRequest = false;
            CurrentDownloads.Add(this);

            // Only this source goes through the vault; every other book is fetched from its own
            // DownloadUri.
            if (book.Source != BookSources.Bookshare)
            {
                DownloadEpub(book);
                return;
            }

            // Create the file name and save it to the book
            var baseFileName = LibraryHelper.CreateFileName(book);           
            // The .part name lets CleanUpFailedDownloads find files whose download never finished.
            var xpsFileName = pickFileName(LibraryHelper.LibraryDirectory, baseFileName, ".xps.part");
            // Keep the filename on the object.  That way if it is cancel it can be deleted
            this.FileName = xpsFileName;
            
            var backgroundWorker = new BackgroundWorker();            
            // xpsFileName is captured by this closure and by the completion handler, so
            // reassigning it after the rename makes a later cleanup delete the renamed .xps file
            // rather than the .part name.
            backgroundWorker.DoWork += delegate
            {
                try
                {                    
                    var bookVault = new BookVault();
                    bookVault.Url = bookVaultSettings.BookVaultUrl;

                    // Request Download
                    RequestDownloadResult result;
                    int transactionType = 0;
                    // Sample and Free map to their vault transaction types; every other
                    // BookTransaction value is sent as Purchased, and only Purchased asks for DRM
                    // in the client info.
                    switch (book.BookTransaction)
                    {
                        case BookTransaction.Sample:
                            transactionType = (int)BookVaultBookTransactionType.Sample;
                            break;
                        case BookTransaction.Free:
                            transactionType = (int)BookVaultBookTransactionType.Free;
                            break;
                        default:
                            transactionType = (int)BookVaultBookTransactionType.Purchased;
                            break;
                    }
                                        
                    var isPurchased = transactionType == (int)BookVaultBookTransactionType.Purchased;
                    var clientInfo = this.GetClientInfo(isPurchased);

                    result = bookVault.RequestClientDownloadWithTokenEx(LoginHelper.Instance.Token, book.Isbn, transactionType, clientInfo);

                    // address starts with http://http//: strip off the first http://
                    if (result.Url != null && (result.Url.StartsWith("http://http:") || result.Url.StartsWith("http://https:")))
                    {
                        result.Url = result.Url.Substring(7);
                    }
                        
                    // A non-success code marks the download cancelled, so the completion handler
                    // deletes the .part path and sends no extra Completed; the report itself
                    // carries State Completed with the error and progress 0.
                    if (result.ReturnCode != (int)BookVaultReturnCode.Success)
                    {
                        cancelRequest = true;                        
                        switch (result.ReturnCode)
                        {
                            // A book that is not yet available is reported with its published date
                            // when one is set, otherwise with "soon".
                            case (int)BookVaultReturnCode.Forbidden_BookNotAvailable:
                                DownloadProgressEventArgs preorderedArgs = new DownloadProgressEventArgs()
                                {
                                    Error = new Exception("The Pre-Ordered Book, " + book.Title + ", will be available to downloaded " +
                                        (book.PublishedDate.HasValue ? "on " + book.PublishedDate.Value.ToShortDateString() : "soon")),
                                    State = DownloadProgressState.Completed,
                                    ProgressPercentage = 0
                                };                                   
                                OnDownloadProgressChanged(preorderedArgs);
                                break;
                            default:
                                DownloadProgressEventArgs args = new DownloadProgressEventArgs()
                                {
                                    Error = new Exception("Received error response from book vault: " + result.ReturnCode + ": " + result.Message),
                                    State = DownloadProgressState.Completed,
                                    ProgressPercentage = 0
                                };                                   
                                OnDownloadProgressChanged(args);
                                break;
                        }
                        return;
                    }

                    string location = result.Url;
                    OnDownloadProgressChanged(DownloadProgressState.DownloadStarted);
                    // Blocks this worker until the stream ends or cancelRequest is set; a cancel
                    // mid-stream still leaves a partial file, which is renamed below and then
                    // deleted by the completion handler.
                    DownloadCore(new Uri(location), xpsFileName);                    

                    //remove the .part extension
                    string downloadLocation = pickFileName(LibraryHelper.LibraryDirectory, baseFileName, ".xps");
                    if (File.Exists(downloadLocation))
                    {
                        File.Replace(xpsFileName, downloadLocation, null);
                    }
                    else
                    {
                        File.Move(xpsFileName, downloadLocation);
                    }
                    xpsFileName = downloadLocation;
                    this.FileName = downloadLocation;
                    // FilePath is set only after the rename, so the book never points at the .part
                    // file.
                    book.FilePath = downloadLocation;

                    OnDownloadProgressChanged(DownloadProgressState.DownloadFinished);
                    // A cancel during the transfer stops here, before any license work; the
                    // completion handler then deletes the renamed file.
                    if (cancelRequest) return;
                    
                    // decrypt the file, if needed
                    using (var xpsAccess = new XpsDocumentAccess(xpsFileName, book.Isbn, null))
                    {
                        // Only an encrypted document triggers the license check, and a license
                        // already in the local store skips acquisition.
                        if (xpsAccess.IsEncrypted)
                        {
                            OnDownloadProgressChanged(DownloadProgressState.CheckingLocalStore);

                            // get license from local store
                            var license = LicenseStore.Instance.GetStoredLicense(book.Isbn);

                            if (license == null)
                            {
                                // get new license from SOLMELIA
                                var acquirer = new LicenseAcquirer(BookVaultSettings.Current.SolmeliaAuthority);
                                // If this throws a SolmeliaException, the handler below reports it
                                // and the downloaded file is kept.
                                acquirer.AcquireLicense(book.Isbn, LoginHelper.Instance.Token);
                            }
                        }
                    }
                }
                catch (SolmeliaException ex)
                {
                    // A SOLMELIA failure reports the error but keeps the downloaded book and leaves
                    // cancelRequest unset. CurrentState is then Completed, so the completion
                    // handler sends nothing more.
                    var args = new DownloadProgressEventArgs()
                    {
                        Error = ex,
                        ProgressPercentage = 100,
                        State = DownloadProgressState.Completed
                    };

                    OnDownloadProgressChanged(args); 
                }
                catch (Exception ex)
                {
                    // Any other failure reports Completed with the error, deletes the current file
                    // and sets cancelRequest, so the completion handler deletes again and skips
                    // its own Completed report.
                    var args = new DownloadProgressEventArgs()
                    {
                        Error = ex,
                        ProgressPercentage = 100,
                        State = DownloadProgressState.Completed
                    };

                    OnDownloadProgressChanged(args);
                    CleanUp(xpsFileName);
                    this.cancelRequest = true;
                }
            };
            // Runs after DoWork returns. Completed is sent only when no cancel was set and no
            // earlier report already left CurrentState at Completed, so this handler adds at most
            // one Completed.
            backgroundWorker.RunWorkerCompleted += delegate
            {
                if (!cancelRequest)
                {
                    if (this.CurrentState != DownloadProgressState.Completed)
                    {
                        OnDownloadProgressChanged(DownloadProgressState.Completed);
                    }
                }
                // Covers Cancel, vault errors and caught exceptions alike.
                if (cancelRequest)
                {
                    CleanUp(xpsFileName);
                }
                // when the download is complete, remove it from the downloads list 
                CurrentDownloads.Remove(this);
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Ignores any exception from the delete, such as a locked file, so callers need no
        /// handling of their own.
        /// </summary>
        private void CleanUp(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Downloads from book.DownloadUri straight to its final name in DownloadDirectory,
        /// choosing the extension from the content type identified from the URL; an unrecognised
        /// type gives a name with no extension. Unlike Download, book.FilePath is set before the
        /// transfer starts and no .part name is used.
        /// </summary>
        public void DownloadEpub(LibraryBook book)
        {
            // Create the file name and save it to the book
            var baseFileName = LibraryHelper.CreateFileName(book);
            string extension;
            var type = new EbookContentIdentifier().IdentifyFromUrl(book.DownloadUri);
            switch (type)
            {
                case IdentifiedContentType.Pdf:
                    extension = ".pdf";
                    break;
                case IdentifiedContentType.Epub:
                    extension = ".epub";
                    break;
                case IdentifiedContentType.Xps:
                    extension = ".xps";
                    break;
                default:
                    extension = string.Empty;
                    break;
            }

            var epubFileName = pickFileName(LibraryHelper.DownloadDirectory, baseFileName, extension);           
            // Keep the filename on the object.  That way if it is cancel it can be deleted
            this.FileName = epubFileName;
            book.FilePath = epubFileName;

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += delegate
            {
                try
                {                                        
                    OnDownloadProgressChanged(DownloadProgressState.DownloadStarted);
                    DownloadCore(new Uri(book.DownloadUri), epubFileName);

                    // A zero-length file counts as a failure: the exception goes to the catch
                    // below, which deletes the file and reports the error.
                    if (File.Exists(epubFileName))
                    {
                        using (FileStream stream = File.OpenRead(epubFileName))
                        {
                            if (stream.Length == 0)
                            {
                                throw new Exception("Zero length book.  Book deleted");
                            }
                        }
                    }
                    
                    OnDownloadProgressChanged(DownloadProgressState.DownloadFinished);
                    // Cleanup happens here inside the worker, since this path's completion handler
                    // only reports and never deletes.
                    if (cancelRequest)
                    {
                        CleanUp(epubFileName);
                        return;
                    }

                }
                catch (Exception ex)
                {
                    CleanUp(epubFileName);
                    var args = new DownloadProgressEventArgs()
                    {
                        Error = ex,
                        ProgressPercentage = 100,
                        State = DownloadProgressState.Completed
                    };

                    OnDownloadProgressChanged(args); 
                    this.cancelRequest = true;
                }
            };
            // Sends Completed unless a cancel or a caught error set cancelRequest; the catch above
            // has already sent its own Completed with the error.
            backgroundWorker.RunWorkerCompleted += delegate
            {
                if (!cancelRequest)
                {
                    OnDownloadProgressChanged(DownloadProgressState.Completed);                    
                }
                // when the download is complete, remove it from the downloads list 
                CurrentDownloads.Remove(this);
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Only sets the flag; the transfer stops at the next chunk in DownloadCore, and file
        /// deletion is left to the worker. Cancelled is raised on the caller's thread, and later
        /// worker reports, such as DownloadFinished, may still follow it.
        /// </summary>
        public void Cancel()
        {
            this.cancelRequest = true;
            CurrentDownloads.Remove(this);
            OnDownloadProgressChanged(DownloadProgressState.Cancelled);
        }

        private void OnDownloadProgressChanged(DownloadProgressState state)
        {
            OnDownloadProgressChanged(state, null);
        }

        private void OnDownloadProgressChanged(DownloadProgressState state, double? progress)
        {
            OnDownloadProgressChanged(new DownloadProgressEventArgs() { State = state, ProgressPercentage = progress });
        }

        /// <summary>
        /// Every overload ends here: CurrentState is updated before subscribers run, so handlers
        /// and the completion check see the state being reported.
        /// </summary>
        private void OnDownloadProgressChanged(DownloadProgressEventArgs args)
        {
            this.CurrentState = args.State;
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, args);
            }
        }

        // This method downloads the message in chunks so
        // that download progress can be traced.
        private void DownloadCore(Uri location, string fileLocation)
        {
            // Reads 1024 bytes at a time and raises a Downloading report after each chunk is
            // written.
            int bufferSize = 1024;
            int bytesRead = 0;
            long totalBytesRead = 0;
            byte[] buffer = new byte[bufferSize];

            WebClient DownloadClient = new WebClient();

            using (System.IO.Stream istream = DownloadClient.OpenRead(location))
            {

                // Total comes from the Content-Length header; ProgressPercentage below is the
                // fraction received, not a percent: 512 of 2048 bytes gives 0.25.
                long total = Convert.ToInt64(DownloadClient.ResponseHeaders["Content-Length"]);

                using (FileStream ostream = File.Create(fileLocation))
                {
                    // The following downloads the data in chunks (rather than the damned slow WebClient.DownloadData() method for instance)
                    bytesRead = istream.Read(buffer, 0, bufferSize);
                    // Checked before each write, so Cancel stops the copy at a chunk boundary and
                    // leaves the bytes written so far in the file.
                    while (!cancelRequest && bytesRead > 0)
                    {

                        totalBytesRead += bytesRead;

                        //write the buffer to the file
                        ostream.Write(buffer, 0, bytesRead);

                        OnDownloadProgressChanged(new DownloadProgressEventArgs() { State = DownloadProgressState.Downloading, ProgressPercentage = (((double)totalBytesRead) / total), BytesReceived = totalBytesRead, TotalBytes = total });

                        // get the next chunk
                        bytesRead = istream.Read(buffer, 0, bufferSize);
                    }
                }
                DownloadClient.Dispose();
            }
        }

        /// <summary>
        /// Builds the ClientInfo XML sent to the book vault. It uses the app version, then the
        /// first WMI row for computer model, operating system and video resolution. includeDrm adds
        /// DRM="SOLMELIA". Any exception falls back to the short form with only the partner and
        /// platform.
        /// </summary>
        private string GetClientInfo(bool includeDrm)
        {
            try
            {
                var model = "";
                var os = "";
                var v = "";
                var screenWidth = "";
                var screenHeight = "";
                string[] versionSubs;               
                string bvClientInfo;
                string appVersion;

                versionSubs = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split(new char[] { '.' });
                appVersion = string.Format("{0}.{1}.{2}", versionSubs[0], versionSubs[1], versionSubs[2]);

                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");

                // Each WMI query uses only the first row returned; with no rows the value stays an
                // empty string.
                foreach (ManagementObject mgmtObject in searcher.Get())
                {
                    model = mgmtObject["Model"].ToString().Trim();                    
                    break;
                }

                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                
                foreach (ManagementObject mgmtObject in searcher.Get())
                {
                    os = mgmtObject["Name"].ToString();
                    // Keeps only the text before the first '|' of the Name value, trimmed.
                    os = os.Split('|')[0].Trim();
                    v = mgmtObject["Version"].ToString();
                    break;
                }

                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                
                foreach (ManagementObject mgmtObject in searcher.Get())
                {
                    screenWidth = mgmtObject["CurrentHorizontalResolution"].ToString();
                    screenHeight = mgmtObject["CurrentVerticalResolution"].ToString();
                    break;
                }

                if (includeDrm)
                {
                    // The two templates differ only in the DRM attribute on BookInfo.
                    bvClientInfo = string.Format("<ClientInfo><Partner Id=\"{0}\"/><Platform Id=\"{1}\" Version=\"{2}\"/><Device Model=\"{3}\" OsType=\"{4}\" OsVersion=\"{5}\" ScreenWidth=\"{6}\" ScreenHeight=\"{7}\"/><BookInfo PreferredFormat=\"XPS-PDF\" DRM=\"SOLMELIA\"/></ClientInfo>", Platform.Instance.Name, "Arcadia-Windows", appVersion, model, os, v, screenWidth, screenHeight);
                }
                else 
                {
                    bvClientInfo = string.Format("<ClientInfo><Partner Id=\"{0}\"/><Platform Id=\"{1}\" Version=\"{2}\"/><Device Model=\"{3}\" OsType=\"{4}\" OsVersion=\"{5}\" ScreenWidth=\"{6}\" ScreenHeight=\"{7}\"/><BookInfo PreferredFormat=\"XPS-PDF\"/></ClientInfo>", Platform.Instance.Name, "Arcadia-Windows", appVersion, model, os, v, screenWidth, screenHeight);
                }                   
                
                return bvClientInfo;
            }
            catch (Exception)
            {

                if (includeDrm)
                {
                    return string.Format("<ClientInfo><Partner Id=\"{0}\"/><Platform Id=\"{1}\"/><BookInfo PreferredFormat=\"XPS-PDF\" DRM=\"SOLMELIA\"/></ClientInfo>",
 Platform.Instance.Name, "Arcadia-Windows");
                }
                else
                {
                    return string.Format("<ClientInfo><Partner Id=\"{0}\"/><Platform Id=\"{1}\"/><BookInfo PreferredFormat=\"XPS-PDF\"/></ClientInfo>",
 Platform.Instance.Name, "Arcadia-Windows");
                }
            }            
        }
    }
}
