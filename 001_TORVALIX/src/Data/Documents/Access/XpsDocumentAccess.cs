using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Serialization;
using ObvoRa;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Rendering.Epub;
using TORVALIX.Data.Documents.Rendering.Xps;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.DRM;
using TORVALIX.Error;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// Provides URIs and streams for all the items in an XPS document package.
    /// </summary>
    public class XpsDocumentAccess : DocumentAccessBase, IDisposable
    {
        /// <summary>
        /// Paths relative to the document path.
        /// </summary>
        public const string FlowSubPath = "Other/TORVALIX/Flow/";
        /// <summary>
        /// Relative to DocumentPath, like FlowSubPath.
        /// </summary>
        public const string TorvalixCoverSubPath = "Other/TORVALIX/CoverArt.JPG";

        /// <summary>
        /// The default path of the Fixed Document Sequence within any XPS document package.
        /// </summary>
        public const string DefaultDocumentPath = "/Documents/1/";

        /// <summary>
        /// The DocumentSequence namespace.
        /// </summary>
        public const string FixedDocumentSequenceSchema = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";

        /// <summary>
        /// The PackageRelationships content type.
        /// </summary>
        public const string PackageRelationships = "application/vnd.openxmlformats-package.relationships+xml";

        /// <summary>
        /// The FixedPage content type.
        /// </summary>
        public const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";

        /// <summary>
        /// True Type font content type.
        /// </summary>
        public const string TtfFontContentType = "application/vnd.ms-opentype";

        /// <summary>
        /// XML content type.
        /// </summary>
        public const string XmlContentType = "text/xml";

        /// <summary>
        /// BinaryData content type.
        /// </summary>
        public const string BinaryDataContentType = "application/octet-stream";

        private Package package;
        private Uri xpsUri;
        private bool isPackageOpenedByXpsAccess;
        private List<string> imageUris;
        private DocumentSettings documentSettings;
        private XpsMetadata metadata;
        private XpsRights rights;
        private License license;
        private string isbn;
        private Uri fixedDocumentUri;
        private string documentPath;
        private List<string> pagePaths;
        private Dictionary<int, XpsDecryptor> decryptors = new Dictionary<int, XpsDecryptor>();

        /// <summary>
        /// Get the <code>Metadata</code> instance for this document.
        /// </summary>
        public XpsMetadata Metadata
        {
            get
            {
                // Every member locks on the Package object itself. Instances that share a cached
                // package therefore also share this lock. After Dispose sets package to null, lock
                // throws, so members that lock cannot be used after disposal.
                lock (package)
                {
                    // Created on first use, and in practice during construction through
                    // SetupEncryption.
                    if (metadata == null)
                    {
                        metadata = new XpsMetadata(this);
                    }
                    return metadata;
                }
            }
        }

        public override IRights Rights
        {
            get
            {
                lock (package)
                {
                    if (rights == null)
                    {
                        rights = new XpsRights(this);
                    }
                    return rights;
                }
            }
        }

        public bool IsSideLoaded
        {
            get
            {
                // Without settings, a document counts as side-loaded.
                if (documentSettings == null) return true;
                // A local book counts as side-loaded only while it is not archived.
                return documentSettings.Book.IsLocal && !documentSettings.Book.IsArchived;
            }
        }

        /// <summary>
        /// Gets an XpsDecryptor for the current thread such that the thread wil
        /// be able to resue the decryption key unencrypted content items without
        /// having to recompute the key.
        /// </summary>
        private XpsDecryptor DecryptorForCurrentThread
        {
            get
            {
                // Decryptors are kept per managed thread id, so each thread reuses its own key
                // state. The license is fetched once, on the first decryptor created, and is
                // shared by all of them.
                var thread = Thread.CurrentThread;
                var threadId = thread.ManagedThreadId;
                XpsDecryptor result;
                if (!decryptors.TryGetValue(threadId, out result))
                {
                    if (license == null)
                    {
                        license = LicenseStore.Instance.GetStoredLicense(isbn);
                    }
                    result = new XpsDecryptor(this, license);
                    decryptors[threadId] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// Open the document format package using the given URI and file access.
        /// </summary>
        /// <param name="filePath">URI as a string</param>
        /// <param name="fileAccess">access mode used to open the package</param>
        public XpsDocumentAccess(string filePath, string isbn, DocumentSettings documentSettings = null)
            : this(new Uri(filePath), isbn, FileAccess.ReadWrite, documentSettings)
        {
        }

        /// <summary>
        /// Open the document format package using the given URI and file access.
        /// </summary>
        /// <param name="filePath">URI as a string</param>
        /// <param name="fileAccess">access mode used to open the package</param>
        public XpsDocumentAccess(string filePath, string isbn, FileAccess fileAccess, DocumentSettings documentSettings = null)
            : this(new Uri(filePath), isbn, fileAccess, documentSettings)
        {
        }

        /// <summary>
        /// Open the document format package using the given URI and file access.
        /// </summary>
        /// <param name="xpsUri">Package URI</param>
        /// <param name="fileAccess">access mode used to open the package</param>
        public XpsDocumentAccess(Uri xpsUri, string isbn, FileAccess fileAccess, DocumentSettings documentSettings = null)
        {
            // The package is looked up in the shared PackageStore first. When another owner
            // already opened and cached it, this instance reuses that same Package object and does
            // not own it, so isPackageOpenedByXpsAccess stays false and Dispose leaves it open.
            this.package = PackageStore.GetPackage(xpsUri);
            this.xpsUri = xpsUri;
            this.documentSettings = documentSettings;
            this.isbn = isbn;

            if (package == null)
            {
                // No package in the cache => Open a package with the given FileAccess
                var fileShare = fileAccess == FileAccess.Read ? FileShare.Read : FileShare.None;
                this.package = Package.Open(xpsUri.LocalPath, FileMode.Open, fileAccess, fileShare);

                // Cache the package, so that the DocumentViewer could know which package to get
                try
                {
                    // In case if package is already cached
                    PackageStore.AddPackage(this.xpsUri, package);
                }
                catch (Exception)
                {
                }

                // Indicate that package is opened by XpsDocumentAccess
                this.isPackageOpenedByXpsAccess = true;
            }
            // IsEncrypted must be set before anything reads a flow, page or decrypted part,
            // because those members choose between the decryptor and plain package streams based
            // on it.
            SetupEncryption();
            // A book that requires a feature this app lacks makes the constructor throw
            // MirevexFeatureException.
            CheckFeatures();
        }

        /// <summary>
        /// Closes the underlying package.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Return if the package is already closed or not exists
            if (package == null)
            {
                // Disposing a second time returns here and does nothing.
                return;
            }

            lock (package)
            {
                // Only a package opened by this instance is closed and uncached. A package found
                // in the cache belongs to whoever opened it.
                if (isPackageOpenedByXpsAccess)
                {
                    // Remove the package from the cache.
                    if (PackageStore.GetPackage(this.xpsUri) != null)
                    {
                        // The cache entry is removed before the package is closed, so a later
                        // lookup for this URI cannot return a closed package.
                        PackageStore.RemovePackage(this.xpsUri);
                    }
                    // Close the package.
                    package.Close();
                    this.isPackageOpenedByXpsAccess = false;
                }
            }
            // Forget about package.
            package = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Saves info about updated and deleted parts to the package and
        /// commits all changes.
        /// </summary>
        public void Flush()
        {
            lock (package)
            {
                if (package != null)
                {
                    package.Flush();
                }
            }
        }

        public override IPageRenderer CreatePageRenderer(PageViewType? preferredViewType)
        {
            if (this.Metadata.HasEpubContent)
            {
                // EPUB rendering is used when the book has no XPS content, or has both and flow
                // view was asked for. A null preference with both kinds present falls through to
                // XPS.
                if (!this.Metadata.HasXpsContent || preferredViewType == PageViewType.FlowOptimized)
                {
                    return new EpubPageRenderer(this);
                }
            }

            return new XpsPageRenderer(this);
        }

        /// <summary>
        /// Gets a value indicating whether this DocumentAccess object hold an
        /// EPub document or not.
        /// </summary>
        public bool IsEmbeddedEPub
        {
            get
            {
                return Metadata.HasEpubContent;
            }
        }

        /// <summary>
        /// Returns base URI of the package.
        /// </summary>
        public Uri XpsUri
        {
            get
            {
                return xpsUri;
            }
        }

        /// <summary>
        /// Returns URI of the document of the package.
        /// </summary>
        public Uri FixedDocumentUri
        {
            get
            {
                if (fixedDocumentUri == null)
                {
                    lock (package)
                    {
                        // Get the part represented by the package level start part relationship
                        PackageRelationshipCollection relationshipsPackage = package.GetRelationshipsByType(FixedDocumentSequenceSchema);
                        // Only the first relationship of the fixed-document-sequence type is used.
                        IEnumerator<PackageRelationship> enumerator1 = relationshipsPackage.GetEnumerator();
                        enumerator1.MoveNext();
                        PackageRelationship relationshipDocSeq = enumerator1.Current;

                        Uri partUriDocSeq = PackUriHelper.ResolvePartUri(relationshipDocSeq.SourceUri, relationshipDocSeq.TargetUri);
                        PackagePart pkgPartStart = package.GetPart(partUriDocSeq);

                        // Load the start part (markup)
                        using (Stream stream = pkgPartStart.GetStream(FileMode.Open, FileAccess.Read))
                        using (XmlTextReader xmlreader = new XmlTextReader(stream))
                        {
                            // With no resolver, the reader does not fetch external DTDs or
                            // entities named in package markup.
                            xmlreader.XmlResolver = null;
                            // The scan stops at the first DocumentReference. Later references in
                            // the sequence are ignored.
                            while (xmlreader.Read() && fixedDocumentUri == null)
                            {
                                if (xmlreader.NodeType == XmlNodeType.Element &&
                                    xmlreader.Name == "DocumentReference")
                                {
                                    fixedDocumentUri = new Uri(xmlreader.GetAttribute("Source"), UriKind.Relative);
                                }
                            }
                        }

                        // The relative Source is resolved against the relationship's source. For
                        // example, "Documents/1/FixedDocument.fdoc" from the package root becomes
                        // "/Documents/1/FixedDocument.fdoc".
                        fixedDocumentUri = PackUriHelper.ResolvePartUri(relationshipDocSeq.SourceUri, fixedDocumentUri);
                    }
                }

                return fixedDocumentUri;
            }
        }

        /// <summary>
        /// Returns the path to the parts directory of this document within the document format package.
        /// </summary>
        public string DocumentPath
        {
            get
            {
                if (documentPath == null)
                {
                    // FixedDocument part contains relative URI to either the DefaultDocumentPath or a StructurePart.
                    string uri = FixedDocumentUri.ToString();

                    // Scan backwards from the end until a / is found. Compare to this app's DocumentPath url below
                    int i = uri.Length - 1;
                    // The result keeps the trailing slash, so "/Documents/1/FixedDocument.fdoc"
                    // gives "/Documents/1/". If there is no slash, the scan stops at index 0 and
                    // only the first character is kept.
                    for (; uri[i] != '/' && i > 0; i--) ;

                    // Keep this forward slash
                    documentPath = uri.Substring(0, i + 1);
                }

                return documentPath;
            }
        }

        /// <summary>
        /// Returns number of the pages of the XPS document.
        /// </summary>
        public int PageCount
        {
            get
            {
                return PagePaths.Count;
            }
        }

        /// <summary>
        /// All of the page paths in the book.
        /// </summary>
        public List<string> PagePaths
        {
            get
            {
                if (pagePaths == null)
                {
                    lock (package)
                    {
                        // 100 is only the starting capacity. Books with more pages simply grow the
                        // list.
                        pagePaths = new 
                            List<string>(100);

                        // Parse the document
                        PackagePart documentPart = package.GetPart(FixedDocumentUri);

                        using (Stream documentStream = documentPart.GetStream(FileMode.Open, FileAccess.Read))
                        {
                            using (XmlTextReader reader = new XmlTextReader(documentStream))
                            {
                                reader.XmlResolver = null;
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "PageContent")
                                    {
                                        // Fall-through to this app's DocumentPath url, which includes ending forward slash
                                        string pagePath = reader.GetAttribute("Source");

                                        // Absolute sources are kept as they are. A relative source
                                        // is prefixed, so "Pages/1.fpage" becomes
                                        // "/Documents/1/Pages/1.fpage".
                                        if (!pagePath.StartsWith("/"))
                                        {
                                            // Some books, such as ones with TOCs, don't scope the path to unpackaged ones with relative urls
                                            pagePath = DocumentPath + pagePath;
                                        }

                                        // The list follows PageContent order, so a page index is a
                                        // position in this list.
                                        pagePaths.Add(pagePath);
                                    }
                                }
                            }
                        }
                    }
                }

                return pagePaths;
            }
        }

        /// <summary>
        /// Returns true if this is an encrytped document.
        /// </summary>
        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// Returns all parts contained in the package.
        /// </summary>
        public PackagePartCollection GetParts()
        {
            lock (package)
            {
                return package.GetParts();
            }
        }

        /// <summary>
        /// Takes an array of relative path components followed by a file name,
        /// normalizes it removing '..' and other artifacts and returns a URI for 
        /// the normalized path.
        /// </summary>
        public static Uri GetPartUri(string partPath)
        {
            // Only the file name is percent-escaped. Directory components pass through as
            // normalized.
            string[] pathComponents = PathHelper.NormalizeRelativePathComponents(partPath);

            // For the final element, the filename, we need to percent escape space, percent,
            // and possibly a few other characters.
            string partName = pathComponents[pathComponents.Length - 1];
            StringBuilder filenameBuilder = new StringBuilder(partName.Length + 10); // 10 = room for a few escapes
            // Each character is escaped on its own, so "My Page[1].fpage" becomes
            // "My%20Page%5B1%5D.fpage". An already escaped "a%20b" becomes "a%2520b".
            foreach (char ch in partName)
            {
                if (ch == ' ')
                {
                    filenameBuilder.Append("%20");
                }
                else if (ch == '%')
                {
                    filenameBuilder.Append("%25");
                }
                else if (ch == '[')
                {
                    filenameBuilder.Append("%5B");
                }
                else if (ch == ']')
                {
                    filenameBuilder.Append("%5D");
                }
                else
                {
                    filenameBuilder.Append(ch);
                }
            }
            pathComponents[pathComponents.Length - 1] = filenameBuilder.ToString();

            // The leading slash makes the result an absolute part name, even though the Uri is
            // built as relative.
            string normalizedPath = '/' + String.Join("/", pathComponents);
            var partUri = new Uri(normalizedPath, UriKind.Relative);
            return partUri;
        }

        /// <summary>
        /// Takes an array of relative path components followed by a file name,
        /// normalizes it removing '..' and other artifacts, and returns a package part.
        /// </summary>
        public PackagePart GetPart(string partPath)
        {
            try
            {
                Uri partUri = GetPartUri(partPath);

                lock (package)
                {
                    // A missing part yields null here. GetPartType and GetStream call
                    // package.GetPart directly instead.
                    if (!package.PartExists(partUri))
                    {
                        return null;
                    }
                    return package.GetPart(partUri);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true if a part with partPath exists in the package.
        /// </summary>
        public override bool PartExists(string partPath)
        {
            try
            {
                var partUri = GetPartUri(partPath);
                lock (package)
                {
                    return package.PartExists(partUri);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the content type for a given part.
        /// </summary>
        public string GetPartType(string partPath)
        {
            lock (package)
            {
                Uri partUri = GetPartUri(partPath);
                var part = package.GetPart(partUri);
                return part.ContentType;
            }
        }

        /// <summary>
        /// Returns a stream to the contents of any part.
        /// </summary>
        public override Stream GetStream(string partPath)
        {
            lock (package)
            {
                Uri partUri = GetPartUri(partPath);
                var packagePart = package.GetPart(partUri);
                Stream stream = packagePart.GetStream(FileMode.Open, FileAccess.Read);
                return stream;
            }
        }

        /// <summary>
        /// Returns a stream to the contents of a flow.
        /// </summary>
        public Stream GetFlow(string flowName)
        {
            // Encrypted flows come from the decryptor. Plain flows live under the document path,
            // e.g. "/Documents/1/Other/TORVALIX/Flow/" followed by the flow name.
            if (IsEncrypted)
            {
                return DecryptorForCurrentThread.GetDecryptedFlow(flowName);
            }
            else
            {
                string flowPath = DocumentPath + FlowSubPath + flowName;
                return GetStream(flowPath);
            }
        }

        /// <summary>
        /// Gets a stream of the decrypted contents of any part.
        /// </summary>
        public override Stream GetDecryptedStream(string partPath, bool isCompressed)
        {
            if (IsEncrypted)
            {
                return DecryptorForCurrentThread.GetDecryptedStream(partPath, isCompressed);
            }
            else
            {
                return GetStream(partPath);
            }
        }

        /// <summary>
        /// Get the <code>XmlReader for the given part.</code>
        /// </summary>
        /// <param name="partUri"></param>
        /// <returns></returns>
        public XmlReader GetXmlReader(string partPath)
        {
            // This reads the raw part. Encrypted content needs GetDecryptedStream instead.
            Stream stream = GetStream(partPath);
            if (stream == null)
            {
                throw new FileNotFoundException(partPath);
            }
            return XmlReader.Create(stream);
        }

        /// <summary>
        /// Get the <code>XmlWriter for the given part.</code>
        /// </summary>
        /// <param name="partUri"></param>
        /// <returns></returns>
        public XmlWriter GetXmlWriter(string partPath)
        {
            lock (package)
            {
                Uri partUri = GetPartUri(partPath);

                // If part exists - delete it and re-create it.
                if (package.PartExists(partUri))
                {
                    package.DeletePart(partUri);
                }

                PackagePart part = package.CreatePart(partUri, XmlContentType, CompressionOption.Normal);
                Stream stream = part.GetStream(FileMode.Create, FileAccess.Write);
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true
                };
                // The caller owns and must dispose the writer. The lock is released on return, so
                // all writing happens outside it.
                return XmlWriter.Create(stream, settings);
            }
        }

        /// <summary>
        /// Deserializes an instance of the specified Type on the specified XPS Part, with the
        /// specified Namespace and Decryption Option.
        /// </summary>
        /// <typeparam name="T">The target Type to serialize.</typeparam>
        /// <param name="partPath">The path to the xps document Part.</param>
        /// <param name="useDecryption">True to use the XpsDecryptor to access the Part data.</param>
        /// <returns>A deserialized instance of the specified Type.</returns>
        public T DeserializeXml<T>(string partPath, bool useDecryption)
        {
            return DeserializeXml<T>(partPath, useDecryption, null);
        }

        /// <summary>
        /// Deserializes an instance of the specified Type on the specified XPS Part, with the
        /// specified Namespace and Decryption Option.
        /// </summary>
        /// <typeparam name="T">The target Type to serialize.</typeparam>
        /// <param name="partPath">The path to the xps document Part.</param>
        /// <param name="useDecryption">True to use the XpsDecryptor to access the Part data.</param>
        /// <param name="xmlNamespace">The root namespace to use.</param>
        /// <returns>A deserialized instance of the specified Type.</returns>
        public T DeserializeXml<T>(string partPath, bool useDecryption, string xmlNamespace)
        {
            T value;
            // The lock covers both opening the stream and deserializing, so other package access
            // waits until the whole object is read.
            lock (package)
            {
                // Decrypted parts are always read as compressed.
                Stream stream = useDecryption ? GetDecryptedStream(partPath, isCompressed: true) : GetStream(partPath);
                try
                {
                    var serializer = new XmlSerializer(typeof(T), xmlNamespace);
                    value = (T)serializer.Deserialize(stream);
                }
                finally
                {
                    if (stream != null) stream.Dispose();
                }
            }
            return value;
        }

        /// <summary>
        /// Returns page size.
        /// </summary>
        public Size GetPageSize(int pageIndex)
        {
            // This default is kept for any dimension whose attribute is missing or does not parse.
            // Width and Height are applied independently.
            Size pageSize = new Size(816, 1056);

            using (Stream sourceStream = GetPageXaml(pageIndex))
            using (XmlTextReader xmlReader = new XmlTextReader(sourceStream))
            {
                xmlReader.XmlResolver = null;
                // Try to determine the size of the page.
                if (xmlReader.ReadToFollowing("FixedPage"))
                {
                    double size;
                    string attr = xmlReader.GetAttribute("Width");
                    if (Double.TryParse(attr, out size))
                    {
                        pageSize.Width = size;
                    }

                    attr = xmlReader.GetAttribute("Height");
                    if (Double.TryParse(attr, out size))
                    {
                        pageSize.Height = size;
                    }
                }
            }
            return pageSize;
        }

        /// <summary>
        /// Returns thumbnail of the specified page.
        /// </summary>
        public override BitmapSource GetThumbnail(int pageIndex)
        {
            BitmapSource bitmap = null;
            try
            {
                // Thumbnails are numbered from 1, so page index 0 reads "Metadata/1.jpg" under the
                // document path. Any failure here yields null rather than an exception.
                string source = DocumentPath + "Metadata/" + (pageIndex + 1) + ".jpg";
                if (PartExists(source))
                {
                    using (var sourceStream = GetStream(source))
                    {
                        if (sourceStream != null)
                        {
                            bitmap = CreateBitmapImage(sourceStream);
                        }
                    }
                }
            }
            catch
            {
            }
            return bitmap;
        }

        public static BitmapImage CreateBitmapImage(Stream stream)
        {
            // The stream is rewound, so it must be seekable. It is closed before returning, even
            // though the caller supplied it.
            stream.Position = 0;
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad decodes everything during EndInit, which is why the stream can be closed
            // right after.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            // Freezing lets the image be used from threads other than the one that created it.
            bitmapImage.Freeze();
            stream.Close();
            return bitmapImage;
        }

        /// <summary>
        /// Return the TORVALIX cover image if one has been provided.
        /// </summary>
        /// <returns></returns>
        public override BitmapSource GetCover()
        {
            string coverPath = DocumentPath + TorvalixCoverSubPath;
            if (PartExists(coverPath))
            {
                using (Stream sourceStream = GetStream(coverPath))
                {
                    return CreateBitmapImage(sourceStream);
                }
            }
            else
            {
                return base.GetCover();
            }
        }

        /// <summary>
        /// Gets a fixedpage of the specified index. This fixedpage supports suspend/resume.
        /// </summary>
        public FrameworkElement GetPage(int pageIndex)
        {
            if (IsEncrypted)
            {
                // The decryptor may fill imageUris through the ref argument. Only the unencrypted
                // path takes the package lock here.
                return DecryptorForCurrentThread.GetDecryptedPage(pageIndex, ref imageUris);
            }

            lock (package)
            {
                Uri partUri = GetPartUri(PagePaths[pageIndex]);

                // Get the page part
                PackagePart pagePart = package.GetPart(partUri);
                using (Stream stream = pagePart.GetStream(FileMode.Open, FileAccess.Read))
                {
                    return LoadPage(pageIndex, stream, partUri);
                }
            }
        }

        public Stream GetPageXaml(int pageIndex)
        {
            if (IsEncrypted)
            {
                return DecryptorForCurrentThread.GetDecryptedPageXaml(pageIndex);
            }
            else
            {
                return GetStream(PagePaths[pageIndex]);
            }
        }

        /// <summary>
        /// Deserializes (loads) fixedpage from the passed stream.
        /// This fixedpage supports suspend/resume.
        /// </summary>
        public FrameworkElement LoadPage(int pageIndex, Stream stream, Uri partUri)
        {
            FrameworkElement page = null;
            ParserContext context = new ParserContext();
            // A pack URI base lets relative references in the page markup, such as images and
            // fonts, resolve to parts of this package.
            context.BaseUri = PackUriHelper.Create(xpsUri, partUri);
            page = XamlReader.Load(stream, context) as FrameworkElement;

            // Content drawn outside the page bounds is clipped.
            page.ClipToBounds = true;

            // The stream is closed here. Callers that wrap it in using dispose it a second time.
            stream.Close();
            return page;
        }

        public void AttachHyperlinkHandlers(FixedPage fp)
        {
            // Only direct children of the page are checked. Links nested deeper get no handler.
            foreach (FrameworkElement uie in fp.Children)
            {
                Uri uri = uie.GetValue(FixedPage.NavigateUriProperty) as Uri;
                if (null != uri && IsBrowsableLink(uri))
                {
                    uie.MouseLeftButtonUp += new MouseButtonEventHandler((s, e) =>
                    {
                        Process.Start(uri.ToString());
                    });
                }
            }
        }

        /// <summary>
        /// Only absolute http, https and mailto links are opened. Relative links and any other
        /// scheme are ignored.
        /// </summary>
        private static bool IsBrowsableLink(Uri uri)
        {
            return uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp ||
                 uri.Scheme == Uri.UriSchemeHttps ||
                 uri.Scheme == Uri.UriSchemeMailto);
        }

        public void ReplacePart(string partPath, string contentType, CompressionOption compression, Stream stream)
        {
            // The buffer is sized from stream.Length, so the stream must be seekable. It is closed
            // here, even though the caller passed it in.
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Close();

            ReplacePart(partPath, contentType, compression, bytes);
        }

        public void ReplacePart(string partPath, string contentType, CompressionOption compression, byte[] bytes)
        {
            lock (package)
            {
                Uri partUri = GetPartUri(partPath);
                // An existing part is deleted first, because CreatePart does not accept a name
                // that already exists.
                if (package.PartExists(partUri))
                {
                    package.DeletePart(partUri);
                }

                PackagePart part = package.CreatePart(partUri, contentType, compression);
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Write))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Parses XPS for indications that it has been encrypted with SOLMELIA rights management.
        /// </summary>
        private void SetupEncryption()
        {
            try
            {
                // Missing or unreadable SOLMELIA metadata is treated as an unencrypted book.
                IsEncrypted = Metadata.SOLMELIA.IsRequired;
            }
            catch
            {
                IsEncrypted = false;
            }
        }

        public void CheckFeatures()
        {
            string missingFeatures = MissingRequiredFeatures(Metadata.Features);
            if (!string.IsNullOrEmpty(missingFeatures))
            {
                throw new MirevexFeatureException(missingFeatures);
            }
        }

        /// <summary>
        /// Checks a book for required features that are missing and returns
        /// them as a comma-separated string or an empty string if all required
        /// features were present.
        /// </summary>
        /// <param name="bookFeatures">Feaures for the book.</param>
        /// <returns>The missing required features, or an empty string.</returns>
        private string MissingRequiredFeatures(IEnumerable<Feature> bookFeatures)
        {
            var missing = "";
            bool match;
            foreach (Feature bookFeature in bookFeatures)
            {
                match = false;
                foreach (Feature appFeature in AppFeatures)
                {
                    // A book feature is satisfied when the app lists the same name with an equal
                    // or higher version.
                    if (bookFeature.Name == appFeature.Name && bookFeature.Version <= appFeature.Version)
                    {
                        match = true;
                        break;
                    }
                }
                // Unmatched features that are not required are ignored. Only required ones are
                // reported.
                if (!match && bookFeature.IsRequired)
                {
                    // Missing entries are joined with ", ", each as the name followed directly by
                    // its version string.
                    missing += (missing == "" ? "" : ", ") + bookFeature.Name + bookFeature.VersionString;
                }
            }
            return missing;
        }

        private List<Feature> _appFeatures;
        /// <summary>
        /// Built once per instance. A feature must be added here before books that require it can
        /// open.
        /// </summary>
        private List<Feature> AppFeatures
        {
            get
            {
                if (_appFeatures == null)
                {
                    // List all features this app is capable of supporting.
                    _appFeatures = new List<Feature>();
                    _appFeatures.Add(new Feature("Metadata", "1.0"));
                    _appFeatures.Add(new Feature("SOLMELIA", "1.1"));
                    _appFeatures.Add(new Feature("EmbeddedEpub", "1.0"));
                    _appFeatures.Add(new Feature("TwoPageSpread", "1.0"));
                    _appFeatures.Add(new Feature("XpsPlaceholder", "1.0"));
                }
                return _appFeatures;
            }
        }
    }
}
