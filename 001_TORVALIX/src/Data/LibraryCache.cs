using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using TORVALIX.Configuration;
using TORVALIX.Data.Documents;
using TORVALIX.Diagnostics;
using TORVALIX.Error;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Data
{
    /// <summary>
    /// This class is used to track lists of books
    /// </summary>
    [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/TORVALIX.Data", IsNullable = false)]
    [Serializable()]
    public class LibraryCache
    {
        /// <summary>
        /// Used to define different kinds of books in the library
        /// </summary>
        enum BookSource
        {
            /// <summary>
            /// Book found in the Store.
            /// </summary>
            Store = 1,

            /// <summary>
            /// Book found in the Free Store.
            /// </summary>
            FreeStore = 2,

            /// <summary>
            /// Book found on the disk.
            /// </summary>
            Disk = 8,

            /// <summary>
            /// Book found in Sideload folder
            /// </summary>
            Sideload = 16,
        }

        /// <summary>
        /// A mutually exclusive lock that guards the singleton instance
        /// and the saving of the cache
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// The current version of the book data.  This value is used
        /// to determine if data has been incorretly cached by earlier versions.
        /// </summary>
        private const int CurrentBookDataVersion = 1;

        /// <summary>
        /// The singleton instance of the LibraryCache class.
        /// </summary> 
        private static LibraryCache _instance = null;

        /// <summary>
        /// Indicates if there was a problem saving the book cache more than once.
        /// </summary>
        [XmlIgnore]
        private bool HadProblemSavingInBookCache { get; set; }

        /// <summary>
        /// Indicates if there was a problem saving the expanded view information more than once.
        /// </summary>
        [XmlIgnore]
        private bool HadProblemSavingExpandedViewInformation { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not to save the extended view information.
        /// </summary>
        [XmlIgnore]
        public static bool IsSaveExtendedViewInformation { protected get; set; }

        /// <summary>
        /// Gets the singleton instance of the LibraryCache class.
        /// </summary>
        [XmlIgnore]
        public static LibraryCache Instance
        {
            // Loads library.xml on first access only. A missing or unreadable file gives an empty
            // cache, so callers never get null from this property.
            get
            {
                // This is the same lock SaveCache takes, so a save cannot run while the instance
                // is being loaded.
                lock (lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = LoadCache();
                    }

                    return _instance;
                }
            }
        }
        /// <summary>
        /// Dictionary to track cache
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, LibraryBook> Cache { get; set; }

        /// <summary>
        /// A serializable key/value entry in the dictionary of cached books.
        /// </summary>
        public struct LibraryBookEntry
        {
            /// <summary>
            /// The dictionary key for this entry.
            /// </summary>
            public string Key;

            /// <summary>
            /// The value held by the entry.
            /// </summary>
            public LibraryBook Value;
        }

        /// <summary>
        /// list of books in the cache
        /// </summary> 
        [XmlElement("Book")]
        public LibraryBookEntry[] _Cache
        {
            // XmlSerializer cannot write a Dictionary, so the books are exposed as key/value
            // entries. Each get builds a new array, so editing the returned array does not change
            // Cache.
            get
            {
                LibraryBookEntry[] result = CopyEntriesFromDictionary(Cache);
                return result;
            }
            // Rebuilds Cache from the loaded entries. A key repeated in the file makes Add throw,
            // and LoadCache then falls back to an empty cache.
            set { Cache = CopyEntriesToDictionary(value); }
        }

        /// <summary>
        /// Dictionary to track store cache
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, LibraryBook> BookVaultCache { get; set; }

        /// <summary>
        /// list of books in the store cache
        /// </summary> 
        [XmlElement("VaultBook")]
        public LibraryBookEntry[] _BookVaultCache
        {
            get
            {
                LibraryBookEntry[] result = CopyEntriesFromDictionary(BookVaultCache);
                return result;
            }
            set { BookVaultCache = CopyEntriesToDictionary(value); }
        }

        private LibraryBookEntry[] CopyEntriesFromDictionary(Dictionary<string, LibraryBook> dictionary)
        {
            // The dictionary must not be null. The constructor and CopyEntriesToDictionary both
            // ensure this for Cache and BookVaultCache.
            LibraryBookEntry[] result = dictionary.Select(b => new LibraryBookEntry() { Key = b.Key, Value = b.Value }).ToArray();
            return result;
        }

        private Dictionary<string, LibraryBook> CopyEntriesToDictionary(LibraryBookEntry[] entries)
        {
            // A null array becomes an empty dictionary, so Cache and BookVaultCache never become
            // null through the setters.
            if (entries == null)
            {
                return new Dictionary<string, LibraryBook>();
            }

            Dictionary<string, LibraryBook> dic = new Dictionary<string, LibraryBook>(entries.Length);
            foreach (var entry in entries)
            {
                dic.Add(entry.Key, entry.Value);
            }
            return dic;
        }

        /// <summary>
        /// directory for cache
        /// </summary> 
        private static DirectoryInfo CacheDirectory
        {
            get
            {
                // Creates the folder on every access if it is missing, so the cache file and cover
                // paths below it can be written without checking.
                string path = UserSettings.WorkingDirectory + @"\Cache";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return new DirectoryInfo(path);
            }
        }

        /// <summary>
        /// File to track cache
        /// </summary> 
        private static FileInfo CacheFile
        {
            get
            {
                return new FileInfo(Path.Combine(CacheDirectory.FullName, "library.xml"));
            }
        }


        readonly Regex replacePunctuation = new Regex(@"[:/\\]+");

        /// <summary>
        /// Private constructor for singleton instance. 
        /// </summary>
        private LibraryCache()
        {
            // Both dictionaries start empty, so a cache made when no file exists, or when loading
            // fails, can be used and saved straight away.
            Cache = new Dictionary<string, LibraryBook>();
            BookVaultCache = new Dictionary<string, LibraryBook>();
        }

        /// <summary>
        /// Adds a book to the library cache, from a directory sweep,
        /// based upon the full path including filename to the book.
        /// 
        /// Note: This method does not trigger a cache save.  It is the responsibility
        ///       of the caller to save the cache.
        /// </summary>
        /// <param name="filePath">Filepath to the book</param>
        /// <returns>LibraryBook representing the asset</returns>
        /// <exception cref="System.IO.FileNotFoundException">The requested book doesn't exist to add</exception>
        public LibraryBook AddDirectorySweepBook(string filePath)
        {
            // The new book is only a seed. If the path is already cached at the current data
            // version, the cached book is returned instead. This does not save the cache.
            LibraryBook book = new LibraryBook();
            book = AddOrReplace(filePath, book);
            return book;
        }

        /// <summary>
        /// Adds a sideloaded book to the library cache based upon the 
        /// full path including filename to the book.
        /// </summary>
        /// <param name="filePath">Filepath to the book</param>
        /// <returns>LibraryBook representing the asset</returns>
        /// <exception cref="System.IO.FileNotFoundException">The requested book doesn't exist to add</exception>
        public LibraryBook AddSideloadedBook(string filePath)
        {
            // The same rules as AddDirectorySweepBook apply. The caller must call SaveCache.
            LibraryBook book = new LibraryBook();
            book = AddOrReplace(filePath, book);
            return book;
        }

        /// <summary>
        /// Adds a downloaded book to the library cache based upon the 
        /// full path including filename to the book.
        /// </summary>
        /// <param name="filePath">Path of book to be added, including directory</param>
        /// <returns>LibraryBook representing the asset</returns>
        /// <exception cref="System.IO.FileNotFoundException">The requested book doesn't exist to add</exception>
        public LibraryBook AddDownloadedBook(string filePath, LibraryBook book)
        {
            // The passed book is used only when the path is not cached. Otherwise the cached
            // object is returned, or refreshed if outdated, and the caller's object is dropped.
            book = AddOrReplace(filePath, book);

            return book;
        }

        /// <summary>
        /// Adds a book to the library cache based upon the 
        /// full path including filename to the book.
        /// </summary>
        /// <param name="filePath">Path of book to be added, including directory</param>
        /// <returns>LibraryBook representing the asset</returns>
        /// <exception cref="System.IO.FileNotFoundException">The requested book doesn't exist to add</exception>
        public LibraryBook AddOrReplace(string filePath, LibraryBook book)
        {
            // Also rejects cached paths whose file has since gone, so a stale entry is never
            // returned.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(LocalStringExtension.Lookup("library_file_not_exists"), filePath);
            }

            // The key is the path exactly as passed, compared with the default ordinal comparer.
            // Two spellings of one path give two entries.
            if (Cache.ContainsKey(filePath))
            {
                book = Cache[filePath];
                // Fills in a missing access time but never overwrites an existing one.
                if (book.LastAccess == DateTime.MinValue)
                {
                    book.LastAccess = DateTime.Now;
                }

                // An entry stamped with an older data version falls through to SetBook, which
                // re-reads it and stamps CurrentBookDataVersion.
                if (book.BookDataVersion >= CurrentBookDataVersion)
                {
                    // The cover is checked on every add because the book file may be newer than
                    // its cached cover. If the cover cannot be built, the previous FrontCover is
                    // kept.
                    Uri test = GetCoverUri(filePath, book.Isbn);
                    if (test != null)
                    {
                        book.FrontCover = test;
                    }

                    return book;
                }
            }

            // For an outdated cached entry, book now refers to the cached object, so it is
            // refreshed in place rather than replaced.
            SetBook(filePath, book);

            return book;
        }

        void SetBook(string filePath, LibraryBook book)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }

            // Remove old version
            if (Cache.ContainsKey(filePath))
            {
                // The entry is removed before re-reading so the Add below cannot hit a duplicate
                // key. If a later step throws, the path is left out of the cache.
                Cache.Remove(filePath);
            }

            // The result is ignored. On failure, only FilePath and LastModified change and the
            // data version is not stamped, so the next add tries the read again.
            CopyValuesFromMetadataXml(filePath, book);

            if (string.IsNullOrEmpty(book.Title))
            {
                book.Title = Path.GetFileNameWithoutExtension(filePath);
            }

            if (book.LastAccess.Equals(DateTime.MinValue))
            {
                book.LastAccess = DateTime.Now;
            }
            Uri test = GetCoverUri(filePath, book.Isbn);
            if (test != null)
            {
                book.FrontCover = test;
            }

            Cache.Add(filePath, book);
         
            // BookVaultCache is keyed by ISBN, and Cache by path. Once a local copy exists, its
            // vault entry is dropped so the book is not listed in both.
            if (book.Isbn != null && BookVaultCache.ContainsKey(book.Isbn))
            {
                BookVaultCache.Remove(book.Isbn);
            }

        }

        /// <summary>
        /// Reads the metadata XML of the book package
        /// </summary>
        /// <param name="FilePath">Path to the book package</param>
        /// <param name="book">the book to write the information to</param>
        /// <returns>False if the metadata could not be read</returns>
        public bool CopyValuesFromMetadataXml(string FilePath, LibraryBook book)
        {
            // These are set before parsing, so they change even when the read returns false.
            book.FilePath = FilePath;
            book.LastModified = File.GetLastWriteTime(FilePath);

            string title = null;
            string author = null;
            string summary = null;
            string publisher = null;
            string isbn = null;
            double? objWidth = null;
            double? objHeight = null;
            double? objDepth = null;
            string packagerVersion = null;
            string feature = null;
            string keywords = null;
            // Starts empty and a missing value is reset to empty below, so OnlineCover is never
            // null after a successful read.
            string onlineCover = "";
            try
            {
                // Any failure here returns false and leaves the book's metadata untouched.
                // Failures include an unopenable package, a missing part, bad XML, a missing
                // required attribute or a bad number.
                XDocument xdoc = XDocument.Parse(GetMetadataXml(FilePath));

                var version = xdoc.Root.Attribute("PackagerVersion");
                if (version != null)
                {
                    packagerVersion = version.Value;
                }

                // Element names are matched with no XML namespace. Unlike the queries below, Title
                // and Description do not filter on the attribute, so a Title without Main ends the
                // read with false.
                title = (from node in xdoc.Descendants()
                         where node.Name == "Title"
                         select node.Attribute("Main").Value).FirstOrDefault();

                if (title == null)
                {
                    title = Path.GetFileNameWithoutExtension(FilePath);
                }

                var contributors = from node in xdoc.Descendants()
                                   where node.Name == "Contributor" &&
                                         node.Attribute("Author") != null
                                   select node.Attribute("Author");

                // Joins every author. For example, "A" and "B" give "A, B", and no authors leaves
                // author null.
                foreach (var contributor in contributors)
                {
                    author = author + contributor.Value + ", ";
                }
                if (author != null && author.EndsWith(", "))
                {
                    author = author.Substring(0, author.Length - 2);
                }

                summary = (from node in xdoc.Descendants()
                           where node.Name == "Description"
                           select node.Attribute("Text").Value).FirstOrDefault();

                isbn = (from node in xdoc.Descendants()
                        where node.Name == "Identifier" &&
                              node.Attribute("ISBN") != null
                        select node.Attribute("ISBN").Value).FirstOrDefault();

                // Drops one leading 'P'. For example, "P123" becomes "123".
                if (!string.IsNullOrEmpty(isbn) && isbn[0] == 'P')
                {
                    isbn = isbn.Substring(1);
                }

                var publishers = from node in xdoc.Descendants()
                                 where node.Name == "Publisher" &&
                                       node.Attribute("Name") != null
                                 select node.Attribute("Name");

                // Only the first Publisher with a Name is used. Appending to null gives just that
                // value.
                foreach (var pub in publishers)
                {
                    publisher += pub.Value;
                    break;
                }

                var featureds = from node in xdoc.Descendants()
                                where node.Name == "FeaturedStatus" &&
                                      node.Attribute("Status") != null
                                select node.Attribute("Status");

                foreach (var featured in featureds)
                {
                    feature = featured.Value;
                    break;
                }

                int numPreviews = (from node in xdoc.Descendants()
                                   where node.Name == "Preview"
                                   select node).Count();

                var subjects = from node in xdoc.Descendants()
                               where node.Name == "Subject" &&
                                     node.Attribute("Keyword") != null
                               select node.Attribute("Keyword");

                // Joins keywords with "/ ". For example, "History" and "War" give "History/ War".
                foreach (var subject in subjects)
                {
                    keywords = keywords + subject.Value + "/ ";
                }
                if (keywords != null && keywords.EndsWith("/ "))
                {
                    keywords = keywords.Substring(0, keywords.Length - 2);
                }

                onlineCover = (from node in xdoc.Descendants()
                               where node.Name == "Cover" &&
                                     node.Attribute("OnlineCover") != null
                               select node.Attribute("OnlineCover").Value).FirstOrDefault();

                if (onlineCover == null)
                {
                    onlineCover = "";
                }

                var widths = from node in xdoc.Descendants()
                             where node.Name == "Dimensions" &&
                                   node.Attribute("Width") != null
                             select node.Attribute("Width");

                var heights = from node in xdoc.Descendants()
                              where node.Name == "Dimensions" &&
                                    node.Attribute("Height") != null
                              select node.Attribute("Height");

                var depths = from node in xdoc.Descendants()
                             where node.Name == "Dimensions" &&
                                   node.Attribute("Depth") != null
                             select node.Attribute("Depth");

                foreach (var width in widths)
                {
                    if (!String.IsNullOrEmpty(width.Value))
                    {
                        objWidth = Convert.ToDouble(width.Value, CultureInfo.InvariantCulture);
                        break;
                    }
                }

                foreach (var height in heights)
                {
                    if (!String.IsNullOrEmpty(height.Value))
                    {
                        objHeight = Convert.ToDouble(height.Value, CultureInfo.InvariantCulture);
                        break;
                    }
                }

                foreach (var depth in depths)
                {
                    if (!String.IsNullOrEmpty(depth.Value))
                    {
                        objDepth = Convert.ToDouble(depth.Value, CultureInfo.InvariantCulture);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Text fields are overwritten only when non-empty, so an earlier value such as the
            // file-name title survives. The fields from Width onward are always overwritten,
            // possibly with null.
            if (!String.IsNullOrEmpty(title))
            {
                book.Title = title;
            }
            if (!String.IsNullOrEmpty(author))
            {
                book.Author = author;
            }
            if (!String.IsNullOrEmpty(summary))
            {
                book.Summary = summary;
            }
            if (!String.IsNullOrEmpty(isbn))
            {
                book.Isbn = isbn;
            }
            if (!String.IsNullOrEmpty(publisher))
            {
                book.Publisher = publisher;
            }
            book.Width = objWidth;
            book.Height = objHeight;
            book.Depth = objDepth;
            book.PackagerVersion = packagerVersion;
            book.IsFeatured = feature;
            book.Keywords = keywords;
            book.OnlineCover = onlineCover;
            // This stamp is what stops AddOrReplace from re-reading the book on later adds.
            book.BookDataVersion = CurrentBookDataVersion;
            return true;
        }

        /// <summary>
        /// Get the metadata from th epackage
        /// </summary>
        /// <param name="filePath">Full path to the book package.</param>
        /// <returns>Metadata XML as string.</returns>
        private string GetMetadataXml(string filePath)
        {
            // A package already held in PackageStore is reused and left open. Only a package
            // opened here is registered, then removed and closed in finally.
            bool openedPackage = false;

            Package package = PackageStore.GetPackage(new Uri(filePath));

            if (package == null)
            {
                package = Package.Open(new Uri(filePath).LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);

                try
                {
                    // Registration is best effort. The read goes ahead even if AddPackage throws.
                    PackageStore.AddPackage(new Uri(filePath), package);
                }
                catch { }

                openedPackage = true;
            }
            ZipDocument XPS = new ZipDocument(new Uri(filePath), package);
            XDocument doc;
            try
            {
                // The metadata part must exist at this fixed path. AlwaysThrow turns a missing
                // part into an exception, which the caller reports as false.
                doc = XPS.GetXDocumentPart(@"Documents\1\Other\TORVALIX\Metadata.xml", MissingXPSFilePartAction.AlwaysThrow);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs whether or not the part was read.
                XPS.Close();

                if (openedPackage)
                {
                    PackageStore.RemovePackage(new Uri(filePath));
                    package.Close();
                }
            }

            // Returned as text, and the caller parses it again.
            return doc.ToString();
        }

        /// <summary>
        /// Gets the cached cover image of a book, creating it when missing or outdated
        /// </summary>
        /// <param name="FilePath">Path to the book package</param>
        /// <returns>Path of the cover, or null if it could not be created</returns>
        /// <exception cref="System.IO.FileNotFoundException">The requested book doesn't exist to add</exception>
        private Uri GetCoverUri(string FilePath, string isbn)
        {
            // Throws before any cover work if the book file is gone.
            if (!File.Exists(FilePath))
            {
                throw new FileNotFoundException();
            }

            // The name comes from a hash of the path, so one path always maps to one cover file.
            // The same book at two paths gets two covers.
            string coverPath = CreateCoverFileNameMD5(FilePath);

            // Rebuilds the cover when it is missing or older than the book file. On failure this
            // returns null and callers keep the previous FrontCover.
            if (!File.Exists(coverPath) || File.GetLastWriteTime(FilePath) > File.GetLastWriteTime(coverPath))
            {
                // If the cover creation fails, return null
                if (!CoverMgr.CreateCover(FilePath, isbn, coverPath))
                {
                    return null;
                }
            }


            return new Uri(coverPath);
        }

        /// <summary>
        /// generate a filename for the file given that which is suitable for the cache
        /// </summary>
        /// <param name="filePath">Path and filename to encode</param>
        /// <returns>new filename</returns>
        private string CreateCoverFileName(string filePath)
        {
            string outputFile = Path.Combine(CacheDirectory.FullName, filePath + ".jpg");
            outputFile = Path.Combine(CacheDirectory.FullName, this.replacePunctuation.Replace(outputFile, "_"));

            return outputFile;
        }

        /// <summary>
        /// generate a filename for the file given that which is suitable for the cache
        /// </summary>
        /// <param name="filePath">Path and filename to encode</param>
        /// <returns>new filename</returns>
        private string CreateCoverFileNameMD5(string filePath)
        {
            string outputFile = Path.Combine(CacheDirectory.FullName, MD5Hash(filePath) + ".jpg");

            return outputFile;
        }

        /// <summary>
        /// Return the UTF8-encoded MD5 hash of an input string as a lowercase hex byte string.
        /// </summary>
        /// <param name="input">String to hash</param>
        /// <returns>Lowercase hex MD5 hash</returns>
        private string MD5Hash(string input)
        {
           // This hash is used only to name cover files. The 16 hash bytes become 32 lowercase hex
           // characters; for example, byte 0x0A becomes "0a".
           MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
           byte[] utf8input = UTF8Encoding.UTF8.GetBytes(input);
            
           byte[] hashBytes = md5.ComputeHash(utf8input);
            
           // Convert the binary hash bytes to a string.
           StringBuilder sb = new StringBuilder();
           foreach (byte b in hashBytes)
           {
               sb.Append(b.ToString("x2").ToLower());
           }

           return sb.ToString();
        }

        static XmlSerializer _libraryCacheSerializer;
        /// <summary>
        /// Built once and reused. It is not locked itself, but its only callers, LoadCache and
        /// SaveCache, run under lockObject.
        /// </summary>
        static XmlSerializer LibraryCacheSerializer
        {
            get
            {
                if (_libraryCacheSerializer == null)
                {
                    _libraryCacheSerializer = new XmlSerializer(typeof(LibraryCache));
                }
                return _libraryCacheSerializer;
            }
        }

        /// <summary>
        /// Serializes the cache for sharing between processes.
        /// </summary>
        public void SaveCache()
        {
            // Serialises saves so two threads never write library.xml at the same time.
            lock (lockObject)
            {
                try
                {
                    // Overwrites library.xml in full on every save.
                    TextWriter writer = new StreamWriter(CacheFile.FullName);
                    LibraryCacheSerializer.Serialize(writer, this);
                    writer.Close();
                }
                catch (Exception ex)
                {
                    // Only the first failure per instance is logged and shown. The flag is never
                    // reset, so later failures are silent.
                    if (!HadProblemSavingInBookCache)
                    {
                        HadProblemSavingInBookCache = true;
                        LogHelper.WriteToLog(ex);
                        String message = LocalStringExtension.Lookup("library_cache_save_error");
                        message = String.Format(message, CacheFile.FullName);
                        MessageDialog.Alert(message);
                    }
                }

                try
                {
                    // Runs even if the main save failed. It has its own try so its failure is
                    // reported separately.
                    if (IsSaveExtendedViewInformation)
                    {
                        SaveDellExpandedViewInformation();
                    }
                }
                catch (Exception ex)
                {
                    if (!HadProblemSavingExpandedViewInformation)
                    {
                        HadProblemSavingExpandedViewInformation = true;
                        LogHelper.WriteToLog(ex);
                        String message = LocalStringExtension.Lookup("library_dell_stage_save_error");
                        MessageDialog.Alert(message);
                    }
                }
            }
        }

        /// <summary>
        /// Only Instance calls this, under lockObject. A missing or unreadable file gives an empty
        /// cache, and the next SaveCache overwrites the old file with it.
        /// </summary>
        private static LibraryCache LoadCache()
        {
            if (!CacheFile.Exists)
            {
                return new LibraryCache();
            }

            TextReader reader = null;

            try
            {
                reader = new StreamReader(CacheFile.FullName);
                var cache = LibraryCacheSerializer.Deserialize(reader) as LibraryCache;
                reader.Close();
                return cache;
            }
            catch (Exception)
            {
                if(reader != null)
                    reader.Close();

                return new LibraryCache();
            }
        }


        /// <summary>
        /// This method will serialize the top 18 books in the Library into a file for the Dell
        /// Adaptive Touch Stage plugin.
        /// </summary>
        protected void SaveDellExpandedViewInformation()
        {

            // Newest file first, by LastModified. Only local books count, up to 18.
            var entries = Cache.OrderByDescending(entry => entry.Value.LastModified)
                                     .Select(entry => entry.Value);

            XElement files = new XElement("file_list");
            int fileCount = 0;

            foreach (LibraryBook entry in entries)
            {
                if (entry.IsLocal)
                {

                    // Each local book needs a FrontCover. A null one throws here, and SaveCache
                    // reports it.
                    XElement file = new XElement("file",
                                        new XElement("icon_path", entry.FrontCover.LocalPath),
                                        new XElement("file_path", entry.FilePath),
                                        new XElement("parameters", @"[filename] -sf"),
                                        new XElement("parameters_10ft", @"[filename] -sf"),
                                        new XElement("app_index", "0"));

                    files.Add(file);

                    // Counts only the books written, so non-local books do not use up the 18
                    // slots.
                    if ((++fileCount) == 18)
                    {
                        break;
                    }
                }
            }

            XDeclaration declaration = new XDeclaration("1.0", "utf-8", null);
            XDocument doc = new XDocument(declaration, files);
            var documentContents = doc.ToString();

            // The launcher reads this fixed folder under roaming application data. CreateDirectory
            // does nothing if it exists, and the file is overwritten on every save.
            string roamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string dellStageFolderPath = roamingPath + @"\Dell\Dell Stage\{8eba49fb-ab98-4b3e-9348-3af07e6f35cd}";

            string saveFilePath = dellStageFolderPath + @"\file_list.xml";

            Directory.CreateDirectory(dellStageFolderPath);
            File.WriteAllText(saveFilePath, documentContents, Encoding.UTF8);
        }

    }
}
