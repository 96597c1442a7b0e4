/*
 * Keeps the application's one list of library books, merging .xps and .epub files found on disk
 * with the books the signed-in user owns in the remote book vault. It also keeps LibraryCache's
 * file cache and vault cache in step with that list. Construction loads local files and cached
 * vault entries and subscribes to sign-in, sign-out and LibraryActionMessage. A sign-in runs
 * Refresh on a background worker, which reloads the vault list through LoadArchived and reconciles
 * Books; a sign-out drops every entry with no file on this computer. Each entry's state rests on
 * two flags, IsLocal (file on this computer) and IsArchived (held in the vault), which Delete,
 * Restore, AdjustLocalBook and UnloadArchived read and set. Local reloads run on a
 * StaBackgroundWorker whose cancellation flag the loops poll.
 */
namespace TORVALIX.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;

    using TORVALIX.Data;
    using TORVALIX.Diagnostics;
    using TORVALIX.IO;
    using TORVALIX.Messaging;
    using TORVALIX.MEF;
    using TORVALIX.Models.Primitives;
    using TORVALIX.Security;
    using TORVALIX.Store.Services;
    using TORVALIX.Store.Services.DTO;

    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// Exported to MEF under ILibraryModel, which is how the static Instance property obtains the
    /// object.
    /// </summary>
    [Export(typeof(ILibraryModel))]
    public class LibraryModel : ViewModel, ILibraryModel, IEventSink<LibraryActionMessage>
    {
        /// <summary>
        /// Filled lazily by the Instance getter; the internal setter releases the previous object
        /// before replacing it.
        /// </summary>
        private static ILibraryModel _Instance = null;
        /// <summary>
        /// Worker from the latest LoadLibraryImplementation call. It is null until the first call,
        /// which makes ShouldCancelBackgroundTask return false and lets
        /// WaitForBackgroundTaskToCancel run its action at once.
        /// </summary>
        private StaBackgroundWorker _backgroundWorker;
        /// <summary>
        /// LibraryHelper.LibraryDirectory as it was at the last LoadLocal; Refresh compares it by
        /// reference to decide whether the local books must be reloaded.
        /// </summary>
        private DirectoryInfo _currentLocalDirectory;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Raised on the UI thread at the end of a LoadLocal that was not cancelled, with Instance
        /// rather than this as sender.
        /// </summary>
        public event EventHandler LocalBooksLoaded;

        /// <summary>
        /// Raised on the UI thread at the end of a completed LoadArchived.
        /// </summary>
        public event EventHandler ArchivedBooksLoaded;

        /// <summary>
        /// Raised by Refresh just before it reloads local books because the library directory
        /// changed.
        /// </summary>
        public event EventHandler Refreshing;

        /// <summary>
        /// Holds both local entries and vault-only entries; nearly every lookup in this class
        /// matches entries by Isbn.
        /// </summary>
        public SafeObservableCollection<LibraryBook> Books { get; private set; }

        /// <summary>
        /// Ownership records from the latest LoadArchived, excluding the "PRO" transaction type. It
        /// is emptied on sign-out, and while it is empty the Add(StoreBook) and Add(string)
        /// overloads do nothing.
        /// </summary>
        public SafeObservableCollection<BookOwnershipInfoEx> BookVaultBooks { get; set; }

        /// <summary>
        /// Taken around the check-then-add on Books in the Add overloads and around the Books
        /// lookups in AddArchived.
        /// </summary>
        readonly object syncLock = new object();

        public static ILibraryModel Instance
        {
            get
            {
                // The first access resolves the export through MefBootstrapper, which runs the
                // constructor and therefore the initial local load.
                if (_Instance == null)
                    _Instance = (ILibraryModel)MefBootstrapper.Resolve(typeof(ILibraryModel));

                return _Instance;
            }
            internal set
            {
                // Releasing the old object first removes its login, logout and message
                // subscriptions, so it stops reacting to events after being replaced.
                if (_Instance != null)
                    _Instance.Release();

                _Instance = value;
            }
        }

        public LibraryModel()
        {
            // Both collections exist before any load runs, because LoadLocal and
            // LoadBookVaultCache add to them.
            Books = new SafeObservableCollection<LibraryBook>();
            BookVaultBooks = new SafeObservableCollection<BookOwnershipInfoEx>();

            // Sign-in reloads the vault list, and sign-out removes the vault-only entries; Release
            // removes both handlers again.
            AuthenticationModel.Current.LogoutCompleted += OnLogoutCompleted;
            AuthenticationModel.Current.LoginCompleted += OnLoginCompleted;

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Library messages arrive at HandleEvent through this subscription.
            _eventAggregator.SubscribeOnDispatcher<LibraryActionMessage>(this);

            // Runs synchronously on the constructing thread, and _backgroundWorker is still null,
            // so the cancel callback returns false. Local files are loaded first so that
            // LoadBookVaultCache can drop vault cache entries whose ISBN is already listed.
            LoadLocal(null, ShouldCancelBackgroundTask);
            // Vault books seen in earlier sessions are shown as archived entries even before any
            // sign-in.
            LoadBookVaultCache();

            // Created after a sign-in (the automatic one at start) has completed: its
            // LoginCompleted was missed, so the vault books are loaded as that event would.
            if (AuthenticationModel.Current.IsAuthenticated)
                OnLoginCompleted(this, null);
        }

        /// <summary>
        /// Undoes the constructor's subscriptions; the Instance setter calls it on the object it
        /// replaces.
        /// </summary>
        public override void Release()
        {
            base.Release();

            _eventAggregator.Unsubscribe<LibraryActionMessage>(this);

            AuthenticationModel.Current.LogoutCompleted -= OnLogoutCompleted;
            AuthenticationModel.Current.LoginCompleted -= OnLoginCompleted;
        }

        public void Load()
        {
            // If a reload is running and can be cancelled, the new load is attached to that
            // worker's completion and this call returns before the new load starts.
            WaitForBackgroundTaskToCancel(() =>
            {
                LoadLibraryImplementation();
            });
        }

        /// <summary>
        /// Removes a book from the library. A local copy is deleted from disk and the entry is
        /// moved into the vault cache as a vault-only book. A vault-only book is deleted on the
        /// server. Only that server case returns a result; every other case returns null.
        /// </summary>
        public DeleteBookResult Delete(LibraryBook book)
        {

            DeleteBookResult result = null;

            // These are three of the four flag combinations; a book that is neither local nor
            // archived matches none of them and is only dropped from Books and the file cache.
            bool libraryAndLocalAndBookVault = book.IsLocal && !book.IsArchived;
            bool libraryAndLocalAndNotBookVault = book.IsLocal && book.IsArchived;
            bool libraryAndNotLocalAndNotBookVault = !book.IsLocal && book.IsArchived;

            // The flags change here, but the three booleans were computed beforehand, so a book
            // that had a local file never reaches the server deletion below. Example: IsLocal true
            // and IsArchived false gives file deleted, flags become false/true, no server call.
            if (libraryAndLocalAndBookVault || libraryAndLocalAndNotBookVault)
            {
                DeleteLocal(book);
                book.IsArchived = true;
                book.IsLocal = false;
            }

            // Matching keys are gathered first and removed after the loop, so the loop never
            // changes the collection it is enumerating.
            List<string> keysToRemove = new List<string>();

            foreach (string key in LibraryCache.Instance.Cache.Keys)
            {
                LibraryBook cachedBook = LibraryCache.Instance.Cache[key];
                if (cachedBook.Isbn == book.Isbn)
                {
                    keysToRemove.Add(key);

                    // A YMB book leaves the vault cache. For any other transaction the condition
                    // is false only when the book was local and not archived (the two booleans
                    // exclude each other), so in all other cases the cached entry is copied into
                    // the vault cache.
                    if (book.BookTransaction == BookTransaction.YMB) // LND or LUY
                        LibraryCache.Instance.BookVaultCache.Remove(cachedBook.Isbn); // evict entry from bookvault cache
                    else
                        if (!libraryAndLocalAndBookVault || libraryAndLocalAndNotBookVault) // Bookvault
                        {
                            // An existing vault cache entry for the ISBN is kept. The copied entry
                            // is marked archived and not local, so LoadBookVaultCache later shows
                            // it as a vault-only book.
                            if (!LibraryCache.Instance.BookVaultCache.ContainsKey(cachedBook.Isbn))
                            {
                                cachedBook.IsArchived = true;
                                cachedBook.IsLocal = false;
                                LibraryCache.Instance.BookVaultCache.Add(cachedBook.Isbn, cachedBook);
                            }
                        }
                }

            }

            foreach (string key in keysToRemove)
            {
                LibraryCache.Instance.Cache.Remove(key);
            }

            // Only a book that was vault-only on entry is deleted on the server.
            if (libraryAndNotLocalAndNotBookVault)
            {
                BookVault vault = new BookVault();
                vault.Url = BookVaultSettings.Current.BookVaultUrl;
                // The server receives transaction code 2 for YMB books and 1 for all others, the
                // same mapping RestoreBook uses.
                result = vault.DeleteBook(LoginHelper.Instance.Token, book.Isbn, book.BookTransaction == BookTransaction.YMB ? 2 : 1);
                LibraryCache.Instance.BookVaultCache.Remove(book.Isbn);
                // After this the entry has neither flag set, although it is removed from Books
                // just below.
                book.IsArchived = false;
            }

            Books.Remove(book);
            // Refresh runs synchronously on the calling thread and only does work while a user is
            // authenticated; it reloads the vault list, so Books reflects the server's view after
            // the deletion.
            Refresh();

            return result;
        }

        /// <summary>
        /// The entry is taken from the last matching file cache entry, then from the vault cache,
        /// and otherwise is built from fetched details for an ISBN listed in BookVaultBooks. Any
        /// failed lookup returns with nothing changed.
        /// </summary>
        public void Restore(StoreBook storeBook)
        {
            for (int i = 0; i < Books.Count; i++)   // scan library, and break if found. technically, this should be the bookownershipinfo restore, but just in case something is out of sync,
                if (Books[i].Isbn == storeBook.Isbn) //this will just make sure the book does not get added to the library twice
                    return;

            // scan librarycache and bookvaultcache. if not there, get book details.
            var libraryCacheBook = (from string key in LibraryCache.Instance.Cache.Keys
                                    where storeBook.Isbn == LibraryCache.Instance.Cache[key].Isbn
                                    select LibraryCache.Instance.Cache[key]).LastOrDefault();

            // A book found in the file cache keeps that entry's flags, which decide below whether
            // the server is contacted at all.
            if (libraryCacheBook == null) // it is not in the librarycache
            {
                if (LibraryCache.Instance.BookVaultCache.ContainsKey(storeBook.Isbn)) // it is not in the current library but it is in book vault cache,
                    libraryCacheBook = LibraryCache.Instance.BookVaultCache[storeBook.Isbn]; // (it was downloaded previously and deleted)
                else // it is not in bookvault cache yet,
                {
                    // Details are fetched only for an ISBN the user owns according to the latest
                    // vault list.
                    BookOwnershipInfoEx bookOwn = (from BookOwnershipInfoEx a in BookVaultBooks where a.ISBN == storeBook.Isbn select a).FirstOrDefault();
                    if (bookOwn == null)
                        return;
                    // A null result ends the restore with nothing changed.
                    libraryCacheBook = MirevexContentCafeServices.GetBookDetails(storeBook.Isbn);
                    if (libraryCacheBook == null)
                        return;
                    // A freshly fetched entry takes its transaction type, loan expiry and purchase
                    // date from the ownership record.
                    libraryCacheBook.BookTransaction = GetTransactionType(bookOwn);
                    libraryCacheBook.OnLoanExpiration = bookOwn.ExpirationDate;
                    libraryCacheBook.PurchasedDate = bookOwn.PurchaseDate;
                }
            }

            if (libraryCacheBook == null)
                return;

            // Any entry that is still local returns below without a server call; only not-local
            // entries are restored.
            bool libraryAndLocalAndBookVault = libraryCacheBook.IsLocal && !libraryCacheBook.IsArchived;
            bool libraryAndLocalAndNotBookVault = libraryCacheBook.IsLocal && libraryCacheBook.IsArchived;
            bool libraryAndNotLocalAndNotBookVault = !libraryCacheBook.IsLocal && libraryCacheBook.IsArchived;
            bool librarhAndNotLocalAndBookVault = !libraryCacheBook.IsLocal && !libraryCacheBook.IsArchived; // YMB LND LUY

            if (libraryAndLocalAndBookVault || libraryAndLocalAndNotBookVault)
                return;

            // Example: IsLocal false with IsArchived true. RestoreBook is called with code 2 for
            // YMB and 1 otherwise, the vault cache entry is evicted, and the flags become local
            // and not archived.
            if (libraryAndNotLocalAndNotBookVault || librarhAndNotLocalAndBookVault)
            {

                if (libraryCacheBook != null)
                {
                    BookVault bookVault = new BookVault();
                    bookVault.Url = BookVaultSettings.Current.BookVaultUrl;
                    bookVault.RestoreBook(LoginHelper.Instance.Token, libraryCacheBook.Isbn, libraryCacheBook.BookTransaction == BookTransaction.YMB ? 2 : 1);
                    LibraryCache.Instance.BookVaultCache.Remove(libraryCacheBook.Isbn);
                    libraryCacheBook.IsArchived = false;
                    libraryCacheBook.IsLocal = true;
                    // Add(string) builds the library entry through AddArchived. Because the vault
                    // cache entry was just removed, that entry comes from Books or from
                    // GetBookDetails rather than from libraryCacheBook. Nothing is added if
                    // BookVaultBooks lacks the ISBN.
                    Add(libraryCacheBook.Isbn);
                    Refresh();
                }
            }

        }

        /// <summary>
        /// Builds a local, non-archived Free entry stamped with the current time. book.DownloadUri
        /// must be non-null because ToString is called on it.
        /// </summary>
        public void Add(FreeBook book)
        {
            LibraryBook libraryBook = new LibraryBook()
            {
                Title = book.Title,
                Author = book.Author,
                Authors = new List<Author>() { new Author() { Name = book.Author } },
                Isbn = book.Isbn,
                FrontCover = book.FrontCover,
                OnlineCover = book.OnlineCover,
                DownloadUri = book.DownloadUri.ToString(),
                IsArchived = false,
                IsLocal = true,
                BookTransaction = BookTransaction.Free,
                BookSourceType = BookSourceType.Free,
                PurchasedDate = DateTime.Now,
                LastAccess = DateTime.Now
            };

            // Added on the calling thread without syncLock, unlike the other Add overloads.
            Books.Add(libraryBook);

            // The entry stays in Books even when the silent login fails and no download starts.
            if (SilentLogin())
                libraryBook.StartDownloading();
        }

        /// <summary>
        /// Add the book to the Library, if it exists in the Book Vault.
        /// </summary>
        /// <param name="book"></param>
        public void Add(StoreBook book)
        {
            // Does nothing until LoadArchived has filled BookVaultBooks; an ISBN missing from that
            // list also adds nothing.
            if (BookVaultBooks.Count() != 0)
            {
                var info = (from BookOwnershipInfoEx a in BookVaultBooks
                            where a.ISBN == book.Isbn
                            select a).FirstOrDefault();

                if (info != null)
                {
                    // AddArchived returns an existing Books entry updated in place, or a new one
                    // from the vault cache or GetBookDetails; null means no details could be
                    // obtained.
                    LibraryBook libraryBook = AddArchived(info);
                    if (libraryBook == null)
                        return;
                    // The download starts before the entry is placed in Books.
                    if (SilentLogin())
                    {
                        libraryBook.StartDownloading();
                    }

                    // The addition is moved to the UI thread. The Contains check covers the case
                    // where AddArchived returned an entry that is already listed.
                    TORVALIX.Execute.OnUIThread(() =>
                        {
                            lock (syncLock)
                            {
                                if (!Books.Contains(libraryBook))
                                    Books.Add(libraryBook);
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Open an Archived Book and kick off the downloader through AddArchived
        /// </summary>
        /// <param name="isbn"></param>
        public void Add(string isbn)
        {
            // Same flow as Add(StoreBook), keyed by a bare ISBN; Restore uses it to relist a
            // restored book.
            if (BookVaultBooks.Count() != 0)
            {
                var info = (from BookOwnershipInfoEx a in BookVaultBooks
                            where a.ISBN == isbn
                            select a).FirstOrDefault();

                if (info != null)
                {
                    LibraryBook libraryBook = AddArchived(info);
                    if (libraryBook == null)
                        return;
                    if (SilentLogin())
                    {
                        libraryBook.StartDownloading();
                    }

                    TORVALIX.Execute.OnUIThread(() =>
                        {
                            lock (syncLock)
                            {
                                if (!Books.Contains(libraryBook))
                                    Books.Add(libraryBook);
                            }
                        });
                }
            }
        }



        /// <summary>
        /// Rebuilds the local entries from the public library directory and the user's library
        /// directory, matching .xps and .epub files in all subdirectories, then reconciles the file
        /// cache. When libraryFiles is non-null it replaces the scan of the user's library
        /// directory. The cache is saved and LocalBooksLoaded is raised only when no cancellation
        /// interrupts the loop.
        /// </summary>
        private void LoadLocal(FileInfo[] libraryFiles, Func<bool> shouldCancelCallback)
        {
            List<FileInfo> files = new List<FileInfo>();

            DirectoryInfo publicLibrary = null;

            if (publicLibrary != null && publicLibrary.Exists)
            {
                files.AddRange(publicLibrary.GetFiles("*.xps", SearchOption.AllDirectories));
                files.AddRange(publicLibrary.GetFiles("*.epub", SearchOption.AllDirectories));
            }
            else if (LibraryHelper.PublicLibraryDirectory.Exists)
            {
                files.AddRange(LibraryHelper.PublicLibraryDirectory.GetFiles("*.xps", SearchOption.AllDirectories));
                files.AddRange(LibraryHelper.PublicLibraryDirectory.GetFiles("*.epub", SearchOption.AllDirectories));
            }

            // allFiles starts as a copy of the public files; files keeps only the public ones for
            // the second pass below.
            List<FileInfo> allFiles = new List<FileInfo>(files);

            // If the user's library directory does not exist, libraryFiles is ignored as well.
            if (LibraryHelper.LibraryDirectory.Exists)
            {
                if (libraryFiles == null)
                {

                    allFiles.AddRange(LibraryHelper.LibraryDirectory.GetFiles("*.xps", SearchOption.AllDirectories));
                    allFiles.AddRange(LibraryHelper.LibraryDirectory.GetFiles("*.epub", SearchOption.AllDirectories));
                }
                else
                {
                    allFiles.AddRange(libraryFiles);
                }
            }

            // Refresh compares against this value to detect a change of library directory.
            _currentLocalDirectory = LibraryHelper.LibraryDirectory;

            IEnumerable<string> diskFileNames = allFiles.Select(file => file.FullName);
            // Book instances aren stored via setting their title, so order by title and not full path.
            // (Ordering by full path was affecting the books order in MasterView and LibraryView)
            IEnumerable<string> cachedFileNames = from entry in LibraryCache.Instance.Cache
                                                  orderby entry.Value.Title
                                                  select entry.Value.FilePath;

            // commonFiles holds cached paths still on disk, in title order; unCachedFiles holds
            // disk paths with no cache entry, in scan order. Union puts the new files first and
            // drops repeats. Example: disk {a.epub, b.xps}, cache {b.xps, c.epub} gives a.epub
            // then b.xps, and c.epub's cache entry is removed.
            IEnumerable<string> commonFiles = cachedFileNames.Where(x => diskFileNames.Contains(x));
            IEnumerable<string> unCachedFiles = diskFileNames.Where(x => !cachedFileNames.Contains(x));
            IEnumerable<string> files1 = unCachedFiles.Union(commonFiles);
            // Cache entries whose file is gone are removed, using the file path as the key.
            foreach (string file in cachedFileNames.Where(x => !diskFileNames.Contains(x)))
            {
                LibraryCache.Instance.Cache.Remove(file);
            }

            foreach (string file in files1)
            {
                // Checked before each file; returning here skips SaveCache and the
                // LocalBooksLoaded event.
                if (shouldCancelCallback != null && shouldCancelCallback())
                    return;

                try
                {
                    // A file that fails to load is logged and skipped, and the loop continues with
                    // the next file.
                    LibraryBook book = LibraryCache.Instance.AddDirectorySweepBook(file);
                    // AdjustLocalBook sets IsLocal and decides IsArchived from vault ownership,
                    // removing vault-only entries that share the ISBN.
                    book = AdjustLocalBook(book);
                    Books.Add(book);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteToLog(ex);
                }
            }

            // For added books make sure that we add any books in our LibraryCache
            // (we don't want to have Cached books loaded from the synced library loaded again)

            // When the device syncs with the desktop we will add only the new books,
            // if we don't add the cache those books will no longer show as they are
            // considered archived by UpdateArchivedBooks
            foreach (FileInfo file in files)
            {
                try
                {
                    // Second pass over the public files only; the Contains check stops a book
                    // loaded in the first pass from being listed twice.
                    LibraryBook book = LibraryCache.Instance.AddDirectorySweepBook(file.FullName);
                    book.IsLocal = true;

                    if (!Books.Contains(book))
                        Books.Add(book);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteToLog(ex);
                }
            }
            

            // Persists the cache after both passes, including the removals of stale paths.
            LibraryCache.Instance.SaveCache();

            // The event is raised on the UI thread; the sender is the shared Instance.
            Execute.OnUIThread(() =>
                {
                    if (LocalBooksLoaded != null)
                        LocalBooksLoaded(Instance, EventArgs.Empty);
                });
        }

        private void UnloadLocal(Func<bool> shouldCancelCallback)
        {
            List<LibraryBook> books = new List<LibraryBook>();

            foreach (LibraryBook book in Books)
            {
                if (book.IsLocal)
                    books.Add(book);
            }

            foreach (LibraryBook book in books)
            {
                if (shouldCancelCallback != null && shouldCancelCallback())
                    return;

                Books.Remove(book);

                if (book.IsArchived && book.Isbn != null)
                {
                    AddArchived(book.Isbn, book.ProductTSN, book.BookTransaction, book.OnLoanExpiration, book.PurchasedDate);
                }
            }
        }

        /// <summary>
        /// Marks a book as local, and as archived when its ISBN appears in BookVaultBooks. An entry
        /// already in Books is returned untouched, and a null ISBN is never archived.
        /// </summary>
        private LibraryBook AdjustLocalBook(LibraryBook book)
        {
            if (Books.Contains(book))
                return book;

            // BookVaultBooks is empty until LoadArchived runs, so books loaded at construction,
            // before any vault list arrives, are all marked not archived.
            if (book.Isbn != null && BookVaultBooks.Where(a => a.ISBN == book.Isbn).Count() > 0)
            {
                book.IsArchived = true;

                // Matching vault-only entries are collected and removed after the loop, so Books
                // is not changed while it is being enumerated; the local copy then stands in for
                // them.
                List<LibraryBook> removeList = new List<LibraryBook>();

                foreach (LibraryBook currentBook in Books)
                {
                    if (currentBook.Isbn == book.Isbn && (!currentBook.IsLocal && currentBook.IsArchived))
                    {
                        // If there is already an item in the library which equals the current book in the for loop
                        // only add the local one.
                        removeList.Add(currentBook);
                    }
                }

                foreach (var item in removeList)
                {
                    Books.Remove(item);
                }
            }
            else
            {
                book.IsArchived = false;
            }

            book.IsLocal = true;

            return book;
        }

        /// <summary>
        /// Lists each vault cache entry whose ISBN is not already in Books as an archived entry.
        /// Entries whose ISBN is already listed are deleted from the vault cache instead.
        /// </summary>
        public void LoadBookVaultCache()
        {
            List<LibraryBook> booksToAdd = new List<LibraryBook>();
            // Removals wait until after the loop over the vault cache keys, so the dictionary is
            // not changed while its keys are enumerated.
            List<string> entriesToRemove = new List<string>();

            foreach (string key in LibraryCache.Instance.BookVaultCache.Keys)
            {
                // ISBNs already in the library (once or more) are dropped from the BookVaultCache,
                // and the rest are added as archived entries.
                if (Books.Any(b => b.Isbn == key))
                {
                    entriesToRemove.Add(key);
                }
                else
                {
                    LibraryBook book = LibraryCache.Instance.BookVaultCache[key];
                    // IsArchived is forced on, while IsLocal keeps its cached value; only
                    // non-local entries load their cover here.
                    book.IsArchived = true;

                    Books.Add(book);

                    if (!book.IsLocal)
                        book.LoadFrontCover();
                }
            }

            foreach (string isbn in entriesToRemove)
                LibraryCache.Instance.BookVaultCache.Remove(isbn);
        }

        /// <summary>
        /// Go through the list of books that have loaners and make sure their information is up-to-date
        /// </summary>
        public void UpdateExpiredLoaners()
        {
            // Synchronous server call. Only ReturnCode 300 is processed, the same success code
            // LoadArchived requires, and any other code leaves the books unchanged without an
            // error.
            var vault = new BookVault { Url = BookVaultSettings.Current.BookVaultUrl };
            var loanersResult = vault.GetLoanerHistory(LoginHelper.Instance.Token);
            if (loanersResult.ReturnCode == 300)
            {
                foreach (var bookInfo in loanersResult.Contents)
                {
                    if (Books.Where(b => b.Isbn == bookInfo.ISBN).SingleOrDefault() != null)
                    {
                        try
                        {
                            // Each loaner record turns the matching book into LookNoDownload and
                            // copies the record's expiration date.
                            var bookInLibrary = Books.Where(b => b.Isbn == bookInfo.ISBN).Single();
                            bookInLibrary.BookTransaction = BookTransaction.LookNoDownload;
                            bookInLibrary.OnLoanExpiration = bookInfo.ExpirationDate;
                        }
                        catch (Exception)
                        {
                            // HACK: Depending on when the user fast-syncs the loaner/Book object to the library 
                            // this can fail during the sync but only affect the current session
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update the purchased dates for books in the users library that match up to books owned in bookVaultbooks
        /// </summary>
        /// <param name="bookVaultBooks"></param>
        /// <remarks>
        /// This method is only really useful for books purchased and brought over since anything purchased in
        /// the software will iherit the date from the bookvault.  However previously, there was a bug which allowed
        /// for books to be brought over without the purchase date and this was a safety-net to add in the purchasedDate
        /// </remarks>
        public void UpdateBookPurchaseDates(SafeObservableCollection<BookOwnershipInfoEx> bookVaultBooks)
        {
            // ISBNs of local books; each is then looked up again, taking the first Books entry
            // with that ISBN.
            var localOwnedbooks = Books.Where(b => b.IsLocal).Select(b => b.Isbn).ToList();
            foreach (var localBookIsbn in localOwnedbooks)
            {
                var libraryBook = Books.Where(b => b.Isbn == localBookIsbn).FirstOrDefault();
                if (libraryBook != null)
                {
                    // Only a missing date is filled in; a date that is already set is never
                    // overwritten.
                    if (!libraryBook.PurchasedDate.HasValue)
                    {
                        DateTime? purchasedDate = bookVaultBooks.Where(b => b.ISBN == libraryBook.Isbn).Select(b => b.PurchaseDate).FirstOrDefault();
                        if (purchasedDate.HasValue)
                        {
                            libraryBook.PurchasedDate = purchasedDate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterate through the Users Library and update the Transaction Type of the book if it is found in the 
        /// bookVaultBooks. This was previously needed since we were simply defaulting a value for the book.
        /// However with pre-Purchased books brought back onto the device, we need to check the type of the book
        /// to make sure it is being identified properly.
        /// </summary>
        /// <param name="bookVaultBooks">All of the books owned by the user</param>
        public void UpdateBookTransactionTypes(SafeObservableCollection<BookOwnershipInfoEx> bookVaultBooks)
        {
            // get the PSL books owned
            var pslBooksOwned = bookVaultBooks.Where(b => b.TransactionType == "PSL").Select(b => b.ISBN).ToList();

            // get the LookNoDownload/Loaner books owned
            var lndBooksOwned = bookVaultBooks.Where(b => b.TransactionType == "LND").Select(b => b.ISBN).ToList();

            // Get the Content PreOrder books owned
            var preOrderBooksOwned = bookVaultBooks.Where(b => b.ProductTypeId == 2).Select(b => b.ISBN).ToList();

            // Get the Sale books owned
            var saleBooksOwned = bookVaultBooks.Where(b => b.TransactionType == "SAL").Select(b => b.ISBN).ToList();

            // The four passes run in order, so a later pass overrides an earlier one for the same
            // book. Example: an ISBN with a preorder record (ProductTypeId 2) and a "SAL" record
            // is set to PrePurchased and then ends as Purchased.
            foreach(var pslBookIsbn in pslBooksOwned)
            {
                var libraryBook = Books.Where(b => b.Isbn == pslBookIsbn).FirstOrDefault();
                if(libraryBook != null)
                {
                    // A "PSL" record only upgrades a Previewed book; other types are left as they
                    // are.
                    if(libraryBook.BookTransaction == BookTransaction.Previewed)
                    {
                        libraryBook.BookTransaction = BookTransaction.Purchased;
                    }
                }
            }

            foreach(var lndBookIsbn in lndBooksOwned)
            {
                var libraryBook = Books.Where(b => b.Isbn == lndBookIsbn).FirstOrDefault();
                if(libraryBook != null)
                {
                    if(libraryBook.BookTransaction != BookTransaction.LookNoDownload)
                    {
                        libraryBook.BookTransaction = BookTransaction.LookNoDownload;
                        // The expiry comes from the first ownership record with this ISBN, and is
                        // copied only when the type changes.
                        libraryBook.OnLoanExpiration = bookVaultBooks.Where(b => b.ISBN == libraryBook.Isbn).Select(b => b.ExpirationDate).FirstOrDefault();
                    }
                }
            }

            foreach(var preBookIsbn in preOrderBooksOwned)
            {
                var libraryBook = Books.Where(b => b.Isbn == preBookIsbn).FirstOrDefault();
                if(libraryBook != null)
                {
                    if(libraryBook.BookTransaction != BookTransaction.PrePurchased)
                    {
                        libraryBook.BookTransaction = BookTransaction.PrePurchased;
                    }
                }
            }

            foreach(var saleBookIsbn in saleBooksOwned)
            {
                var libraryBook = Books.Where(b => b.Isbn == saleBookIsbn).FirstOrDefault();
                if(libraryBook != null)
                {
                    if(libraryBook.BookTransaction != BookTransaction.Purchased)
                    {
                        libraryBook.BookTransaction = BookTransaction.Purchased;
                    }
                }
            }

        }

        /// <summary>
        /// Fetches the user's vault list, replaces BookVaultBooks with it, and reconciles the
        /// non-local entries of Books against the active records (RecordStatusId 1). Afterwards
        /// transaction types, purchase dates and loaner data are brought up to date. Any ReturnCode
        /// other than 300 throws, and Refresh logs the exception.
        /// </summary>
        private void LoadArchived(string token, Func<bool> shouldCancelCallback)
        {
            // IsBusy is set on the UI thread here, while Refresh sets it on its own thread.
            Execute.OnUIThread(() =>
                {
                    ApplicationModel.Current.IsBusy = true;
                });

            BookVault bookVault = new BookVault();
            bookVault.Url = BookVaultSettings.Current.BookVaultUrl;
            GetUserBooksResult getUserBooksResult = bookVault.GetUserBooks(token);
            if (getUserBooksResult.ReturnCode != 300)
            {
                throw new Exception(String.Format("Error acccessing bookvault: {0}: {1}", getUserBooksResult.ReturnCode, getUserBooksResult.Message));
            }

            // "PRO" records never reach BookVaultBooks, so they are neither listed nor counted as
            // owned.
            BookVaultBooks.Clear();
            foreach (BookOwnershipInfoEx item in getUserBooksResult.Contents.Where(b => b.TransactionType != "PRO"))
            {
                BookVaultBooks.Add(item);
            }

            // We need to grab the books from the library that are not local and considered "archived"
            var archiveBooks = Books.Where(b => !b.IsLocal).ToList();

            // get the books that are not in the bookvault but in the library
            var booksInLibraryToRemove = archiveBooks.Select(a => a.Isbn).Where(x => !BookVaultBooks.Where(b => b.RecordStatusId == 1).Select(b => b.ISBN).Contains(x)).ToList();
            // get books that are in the bookvault but not in the library
            var booksInVaultToAdd = BookVaultBooks.Where(b => b.RecordStatusId == 1).Select(b => b.ISBN).Where(x => !archiveBooks.Select(a => a.Isbn).Contains(x)).ToList();


            // Example: non-local ISBNs {A, B} and active vault ISBNs {B, C} remove A from Books
            // and from the vault cache, then add C. Local books take no part in either list.
            foreach (var bookToRemove in booksInLibraryToRemove)
            {
                Books.Remove(Books.Where(b => b.Isbn == bookToRemove).First());
                if (LibraryCache.Instance.BookVaultCache.ContainsKey(bookToRemove))
                {
                    LibraryCache.Instance.BookVaultCache.Remove(bookToRemove);
                }
            }

            foreach (var bookToAdd in booksInVaultToAdd)
            {
                // Checked before each added book; returning skips the update passes and the
                // ArchivedBooksLoaded event.
                if (shouldCancelCallback != null && shouldCancelCallback())
                    return;

                // First takes the first record for the ISBN. If the vault lists the ISBN more than
                // once, that record can be inactive, and then nothing is added for it.
                BookOwnershipInfoEx bookownershipInfo = BookVaultBooks.Where(b => b.ISBN == bookToAdd).First();
                
                if (bookownershipInfo.RecordStatusId == 1) // active book
                {
                    // This check also covers local books, so an owned book with a local file is
                    // not listed a second time.
                    if (Books.FirstOrDefault(b => b.Isbn == bookownershipInfo.ISBN) == null)
                    {
                        LibraryBook info = AddArchived(bookownershipInfo);
                        if (info != null)
                        {
                            Books.Add(info);
                            info.LoadFrontCover();
                        }
                    }
                }
            }

            // These passes run after reconciliation so newly added entries receive their types,
            // dates and loaner data too.
            UpdateBookTransactionTypes(BookVaultBooks);
            UpdateBookPurchaseDates(BookVaultBooks);
            UpdateExpiredLoaners();

            Execute.OnUIThread(() =>
                {
                    ApplicationModel.Current.IsBusy = false;

                    if (ArchivedBooksLoaded != null)
                        ArchivedBooksLoaded(Instance, EventArgs.Empty);
                });
        }

        /// <summary>
        /// Works only while authenticated. It reloads the local books when the library directory
        /// has changed, then reloads the vault list. It runs synchronously on the caller's thread,
        /// and an exception from either load is logged and ends the refresh.
        /// </summary>
        public void Refresh()
        {
            if (AuthenticationModel.Current.IsAuthenticated)
            {
                ApplicationModel.Current.IsBusy = true;

                bool success = false;

                while (!success)
                {
                    if (ShouldCancelBackgroundTask())
                        return;

                    try
                    {
                        // _currentLocalDirectory is null until LoadLocal has run. The local reload
                        // happens only when LibraryHelper.LibraryDirectory is no longer the same
                        // DirectoryInfo reference.
                        if (_currentLocalDirectory != null)
                            if (_currentLocalDirectory != LibraryHelper.LibraryDirectory)
                            {
                                if (Refreshing != null)
                                    Refreshing(this, EventArgs.Empty);

                                // This only starts the background worker and returns, so
                                // LoadArchived below runs while the local scan is still in
                                // progress.
                                LoadLibraryImplementation();
                            }

                        LoadArchived(LoginHelper.Instance.Token, ShouldCancelBackgroundTask);

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteToLog(ex);
                        success = true;
                    }
                }

                ApplicationModel.Current.IsBusy = false;
            }
        }

        private void UnloadArchived()
        {
            // With the vault list emptied, the Add overloads do nothing until the next
            // LoadArchived.
            BookVaultBooks.Clear();
            List<LibraryBook> booksToRemove = new List<LibraryBook>();

            // For MOB-1490: needed to add a filter to remove the archived books of the currentStatus in order to properly
            // show books that need to be archived
            foreach (var book in Books)
            {
                // Books stored on this computer stay listed after sign-out, without the vault flag.
                // All others are removed; they keep the flag, as the vault cache holds them.
                if (!book.IsLocal)
                {
                    booksToRemove.Add(book);
                }
                else
                {
                    book.IsArchived = false;
                }
            }

            foreach (var book in booksToRemove)
            {
                Books.Remove(book);
            }
        }

        /// <summary>
        /// The base type comes from ProductTypeId: 2 gives PrePurchased, 1 gives Purchased,
        /// anything else Owned. A TransactionType of "LND" or "PRE" then overrides it. Example:
        /// ProductTypeId 2 with "LND" gives LookNoDownload.
        /// </summary>
        private BookTransaction GetTransactionType(BookOwnershipInfo info)
        {
            BookTransaction transaction = info.ProductTypeId == 2 ? BookTransaction.PrePurchased : (info.ProductTypeId == 1 ? BookTransaction.Purchased : BookTransaction.Owned);
            switch (info.TransactionType)
            {
                case ("LND"):
                    transaction = BookTransaction.LookNoDownload;
                    break;
                case ("PRE"):
                    transaction = BookTransaction.Previewed;
                    break;
                default:
                    break;
            }

            return transaction;
        }

        private LibraryBook AddArchived(BookOwnershipInfoEx info)
        {
            BookTransaction transaction = GetTransactionType(info);
            // The ownership record's ProductId is stored as the entry's ProductTSN.
            return AddArchived(info.ISBN, info.ProductId, transaction, info.ExpirationDate, info.PurchaseDate);
        }

        /// <summary>
        /// Returns an entry for the ISBN but does not add it to Books; callers do that. An entry
        /// already in Books, matched by ISBN or by "P" followed by the ISBN, is updated in place.
        /// Otherwise the entry comes from the vault cache or is fetched and then cached. The result
        /// is null when Books is null or no details are found.
        /// </summary>
        private LibraryBook AddArchived(string isbn, string productId, BookTransaction transaction, DateTime? onLoanExpiration, DateTime? purchasedDate)
        {
            if (Books == null)
                return null;

            lock (syncLock)
            {
                // A stub is a YMB entry with this ISBN or an entry whose ISBN is "P" followed by
                // this ISBN; it is removed only when the incoming transaction is LookNoDownload.
                LibraryBook stubBook = Books.FirstOrDefault(b => (b.Isbn == isbn && b.BookTransaction == BookTransaction.YMB) || b.Isbn == "P" + isbn);

                if (stubBook != null)
                {
                    if (transaction == BookTransaction.LookNoDownload)
                    {
                        if (stubBook.IsLocal)
                            DeleteLocal(stubBook);
                        // For a local stub, Delete runs the file removal again, but File.Exists is
                        // false by then, so only flags and caches change. Delete also calls
                        // Refresh on this thread while syncLock is held, which C#'s reentrant lock
                        // allows.
                        Delete(stubBook);
                    }
                }
                    
                // Searched again after the stub deletion; a deleted stub is gone, so a fresh entry
                // is built below.
                LibraryBook book = Books.FirstOrDefault(b => b.Isbn == isbn || b.Isbn == "P" + isbn);
                if (book != null)
                {
                    book.ProductTSN = productId;
                    book.IsArchived = true;
                    book.BookTransaction = transaction;
                    book.OnLoanExpiration = onLoanExpiration;
                    book.PurchasedDate = purchasedDate;
                    return book;
                }
            }

            LibraryBook libraryBook = null;

            // An entry taken from the vault cache keeps its cached flags; only the transaction
            // type and dates are overwritten below.
            if (LibraryCache.Instance.BookVaultCache.ContainsKey(isbn))
            {
                libraryBook = LibraryCache.Instance.BookVaultCache[isbn];
            }
            else
            {
                libraryBook = MirevexContentCafeServices.GetBookDetails(isbn);
                if (libraryBook == null)
                    return null;

                if (!LibraryCache.Instance.BookVaultCache.ContainsKey(isbn))
                {
                    LibraryCache.Instance.BookVaultCache.Add(isbn, libraryBook);
                }
            }
            
            libraryBook.BookTransaction = transaction;
            libraryBook.OnLoanExpiration = onLoanExpiration;
            libraryBook.PurchasedDate = purchasedDate;

            return libraryBook;
        }

        /// <summary>
        /// Returns true when already logged in, or when a login with CurrentUser succeeds. If Login
        /// throws, the exception is ignored and the method returns true.
        /// </summary>
        private bool SilentLogin()
        {
            if (!LoginHelper.Instance.IsLoggedIn)
            {
                try
                {
                    AuthenticationModel.Current.Login(AuthenticationModel.Current.CurrentUser);

                    if (!LoginHelper.Instance.IsLoggedIn)
                        return false;
                }
                catch (Exception)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Downloads the user's archived books on a background thread after a logon event.
        /// </summary>
        void OnLoginCompleted(object sender, LoginEventArgs e)
        {
            // A fresh BackgroundWorker is used per sign-in rather than _backgroundWorker, so Load
            // cannot wait on it. The constructor also calls this handler directly, with null
            // arguments.
            BackgroundWorker loginWorker = new BackgroundWorker();

            loginWorker.DoWork += (s, args) => Refresh();
            
            loginWorker.RunWorkerAsync();
        }

        void OnLogoutCompleted(object sender, EventArgs e)
        {
            // Local entries stay listed after sign-out; see the rules inside UnloadArchived.
            UnloadArchived();
        }

        private void LoadLibraryImplementation()
        {
            // Local entries are removed here on the calling thread, and the worker adds them back
            // through LoadLocal.
            LogHelper.WriteElapsedTimeToLog("Entering LibraryView.LoadLibrary");

            List<LibraryBook> booksToRemove = new List<LibraryBook>(Books.Where(b => b.IsLocal));
            // The removals are bracketed by DisableChangeEvents and EnableChangeEvents, and the
            // worker re-enables change events before and after LoadLocal.
            Books.DisableChangeEvents();
            foreach (LibraryBook item in booksToRemove)
                Books.Remove(item);
            Books.EnableChangeEvents();

            // The new worker replaces _backgroundWorker without waiting for the previous one. Load
            // waits through WaitForBackgroundTaskToCancel, but Refresh calls this method directly.
            _backgroundWorker = new StaBackgroundWorker();

            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += (s, e) =>
                                            {
                                                try
                                                {
                                                    Books.EnableChangeEvents();
                                                    LoadLocal(null, ShouldCancelBackgroundTask);
                                                }
                                                catch (Exception exc)
                                                {
                                                    LogHelper.WriteToLog(exc);
                                                }
                                                finally
                                                {
                                                    Books.EnableChangeEvents();
                                                }

                                                // Failed downloads are cleaned up only when no
                                                // cancellation was requested during the load.
                                                if (ShouldCancelBackgroundTask())
                                                    return;

                                                BookDownloader.CleanUpFailedDownloads();
                                            };

            _backgroundWorker.RunWorkerCompleted += (s, e) =>
                                                        {
                                                            LogHelper.WriteElapsedTimeToLog("Exiting LibraryModel.LoadLibrary");
                                                        };

            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Throws ArgumentException, with the looked-up "library_delete_book" text, for a book that
        /// is not local. A missing file is not an error.
        /// </summary>
        private void DeleteLocal(LibraryBook book)
        {
            if (!book.IsLocal)
                throw new ArgumentException("library_delete_book".Lookup());

            if (File.Exists(book.FilePath))
            {
                // The book is unloaded before its file is deleted; a failure to delete is ignored,
                // so callers update flags even when the file remains.
                book.Unload();

                try
                {
                    File.Delete(book.FilePath);
                }
                catch (Exception) { } // HACK: Temporary work-around to prevent exception while deleting a book.
            }
        }

        private bool ShouldCancelBackgroundTask()
        {
            // Reads only the current _backgroundWorker, so the loops stop when that worker has
            // been asked to cancel.
            return _backgroundWorker != null && _backgroundWorker.CancellationPending;
        }

        private void WaitForBackgroundTaskToCancel(Action action)
        {
            // Three cases: with no worker the action runs now; with a busy worker that supports
            // cancellation the action waits for its completion; otherwise this thread spins until
            // the worker is idle.
            if (_backgroundWorker == null)
            {
                action();
            }
            else if (_backgroundWorker.WorkerSupportsCancellation && _backgroundWorker.IsBusy)
            {
                // The handler is attached to the old worker, and the action then replaces
                // _backgroundWorker with a new one.
                _backgroundWorker.RunWorkerCompleted += (sender, e) => action();
                _backgroundWorker.CancelAsync();
            }
            else
            {
                while (_backgroundWorker.IsBusy) ;
                action();
            }
        }

        /* Integration */
        public void HandleEvent(LibraryActionMessage publishedEvent)
        {
            // Messages without a book are ignored. Add lists the book through AdjustLocalBook
            // unless it is already present; Remove drops it from Books and deletes its file.
            if (publishedEvent.Book == null)
                return;

            switch (publishedEvent.Action)
            {
                case LibraryActions.Add:
                    // Naturally, don't add anything if there's already an entry for this book.
                    if (!this.Books.Contains(publishedEvent.Book))
                    {
                        // As in LoadLocal, we'll apply a secondary step.
                        this.Books.Add(AdjustLocalBook(publishedEvent.Book));
                    }
                    break;

                case LibraryActions.Remove:
                    if (this.Books.Contains(publishedEvent.Book))
                    {
                        this.Books.Remove(publishedEvent.Book);
                    }
                    try
                    {
                        // The file is deleted even when the book was not in Books, and any
                        // failure, including a null FilePath, is ignored.
                        File.Delete(publishedEvent.Book.FilePath);
                    }
                    catch { }
                    break;
            }
        }
    }
}
