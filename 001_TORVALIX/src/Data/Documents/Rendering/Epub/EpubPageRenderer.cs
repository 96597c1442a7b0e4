/*
 * Renders EPUB book parts into page bitmaps. Each part's prepared HTML is loaded into an offscreen
 * Awesomium web view sized to the page area and laid out in horizontal columns, one column per
 * page. Pagination loads a part and lets page scripts report word, hyperlink and media rectangles
 * as text; these become a cached part info whose pages are found by dividing each item's
 * horizontal center by the column scroll increment. Rendering reloads the part, shifts the first
 * div left by the page's offset and copies the web view's pixels into a bitmap inside the page
 * margins. Both operations are synchronous: they set a busy flag and a finish-loading action, then
 * pump WebCore.Update until a web view callback clears the flag or rendering is aborted. Resource
 * requests raised on another thread are queued and served one per pump step from the book or from
 * embedded resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AwesomiumSharp;
using TORVALIX.Configuration;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Resources;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Diagnostics;

namespace TORVALIX.Data.Documents.Rendering.Epub
{
    public sealed partial class EpubPageRenderer : IPageRenderer, IDisposable, IDocumentStructure
    {
        /// <summary>
        /// Filenames requested by the page that start with this marker are looked up among this
        /// assembly's embedded resources before the book's own files.
        /// </summary>
        public const string ResourcePrefix = "[RESOURCE]";
        /// <summary>
        /// Only resource requests whose URL starts with this are served; the remainder of the URL
        /// is taken as the requested file's path.
        /// </summary>
        private const string _prefix = "local://base_request.html/";
        /// <summary>
        /// Pause between steps in every wait loop, both on the pumping thread and on the thread
        /// waiting for a resource.
        /// </summary>
        private const int _millisecondsToSleep = 1;
        /// <summary>
        /// Time in milliseconds each script evaluation is allowed before the call stops waiting.
        /// </summary>
        private const int _millisecondsToWaitForJavaScript = 1000;
        /// <summary>
        /// Default page margin: the web view is shrunk by these amounts and its pixels are copied
        /// in at the left and top offsets, so a page keeps 100 px above and 50 px below the text.
        /// </summary>
        private static readonly Thickness _defaultMargin = new Thickness(0, 100, 0, 50);
        /// <summary>
        /// Used only by GetCover when the book has no cover art image; with the 0.5 scale set
        /// there, the web view is 200 by 300 pixels.
        /// </summary>
        private static readonly Size _defaultCoverSize = new Size(400, 600);
        /// <summary>
        /// Shared by all renderers; its lock is held from each constructor until the matching
        /// disposal.
        /// </summary>
        private static readonly WebCoreManager _webCoreManager = new WebCoreManager();
        private StylesheetHelper _stylesheetHelper;
        private EpubFile _epubFile;
        private EpubPart _epubPart;
        /// <summary>
        /// Pagination results keyed by part index; filled by the private PaginatePart, read through
        /// GetPartInfo, and cleared per part by InvalidatePagination.
        /// </summary>
        private Dictionary<int, EpubPartInfo> _partInfos;
        private WebView _webView;
        private int _webViewWidth;
        private int _webViewHeight;
        /// <summary>
        /// Filled on the web view's resource thread and drained by UpdateWebView on the pumping
        /// thread; the queue itself is the lock object for both sides.
        /// </summary>
        private Queue<ResourceRequest> _resourceRequestQueue = new Queue<ResourceRequest>();
        private Thickness _pageMargin;
        private int _pageCount;
        /// <summary>
        /// The part index and result of the pagination in progress, shared between PaginatePart and
        /// the web view callbacks that complete it.
        /// </summary>
        private int _paginatingPartIndex;
        private EpubPartInfo _paginatingPartInfo;
        /// <summary>
        /// Busy flags for the two pump loops; each loop spins until a callback clears its flag.
        /// </summary>
        private bool _isPaginating;
        /// <summary>
        /// Set by AbortRendering; while it is set, every pump loop, resource wait and pagination
        /// callback here exits early.
        /// </summary>
        private bool _renderingAborted;
        private bool _isRendering;
        private bool _disposed;
        /// <summary>
        /// What WebView_OnFinishLoading runs after a part loads: either the pagination step or a
        /// page-copy closure built by RenderPage.
        /// </summary>
        private Action _finishLoadingAction;
        /// <summary>
        /// Which part, scale, page size and settings LoadPart last handed to the web view; -1 means
        /// no part yet.
        /// </summary>
        private int _loadedPartIndex = -1;
        private double _loadedOutputScale;
        private Size? _loadedPageSize;
        private FlowRenderingSettings _loadedRenderingSettings;
        public FlowRenderingSettings RenderingSettings { get; set; }

        public IDocumentStructure DocumentStructure
        {
            // Returns itself, since this class implements IDocumentStructure directly.
            get { return this; }
        }

        /// <summary>
        /// This and PartCount read from the book file and fall back to null and zero once Dispose
        /// has cleared it.
        /// </summary>
        public BookLocationCollection<TableOfContentsEntry> TableOfContents
        {
            get { return _epubFile == null ? null : _epubFile.TableOfContents; }
        }

        public int PartCount
        {
            get { return _epubFile == null ? 0 : _epubFile.Parts.Count; }
        }

        public Thickness PageMargin
        {
            get { return _pageMargin; }
            set { _pageMargin = value; }
        }

        public int PageCount
        {
            get { return _pageCount; }
            private set { _pageCount = value; }
        }

        public Size? PageSize
        {
            // Null because the document fixes no page size; pages take PreferredPageSize as stored
            // by PaginatePart.
            get { return null; }
        }

        public Size PreferredPageSize { get; private set; }
        public double OutputScale { get; private set; }
        /// <summary>
        /// Reported as true, since a part's page count comes from laying it out at the current page
        /// size, scale and settings.
        /// </summary>
        public bool DoesPaginationChange { get { return true; } }
        public IAudioExtensions AudioExtensions { get { return null; } }
        public IReadLogicExtensions ReadLogicExtensions { get { return null; } }

        /// <summary>
        /// A new renderer uses the default flow settings and margin; the cache is sized to the part
        /// count only as a capacity hint.
        /// </summary>
        public EpubPageRenderer(IDocumentAccess documentAccess)
        {
            RenderingSettings = FlowRenderingSettings.DefaultSettings;
            PageMargin = _defaultMargin;
            _epubFile = new EpubFile(documentAccess);
            _isPaginating = false;
            _isRendering = false;
            _partInfos = new Dictionary<int, EpubPartInfo>(_epubFile.Parts.Count);
            _stylesheetHelper = new StylesheetHelper();
            // Entered last, so a book that fails to parse never holds the web core.
            _webCoreManager.Initialize();
        }

        /// <summary>
        /// Drops the cached layout of one part; until it is paginated again, GetPartInfo returns
        /// null for it, so GetPartPageCount reports 0 and RenderPage returns null.
        /// </summary>
        public void InvalidatePagination(int partIndex)
        {
            _partInfos.Remove(partIndex);
        }

        private static string JoinStylizedCaps(string originalRects)
        {
            // Matches text ending in a non-word character followed by one capital letter, such as
            // ":T" in a whole line or "(T" in a word; a bare "T" alone does not match.
            var endsWithUpperCaseSingleCharacterRegex = new Regex(@"\W[A-Z]$");
            if (originalRects == null) { return null; }
            var lines = originalRects.Split(new[] { '\n' });
            var result = new List<string>(lines.Length);
            var index = 0;
            bool joinNextWord = false;
            while (index < lines.Length)
            {
                var currentLine = lines[index];
                if (currentLine.Contains("\u0008"))
                {
                    if (!joinNextWord && endsWithUpperCaseSingleCharacterRegex.IsMatch(currentLine.Replace("\u0008", "")))
                    {
                        joinNextWord = true;
                    }
                    currentLine = currentLine.Replace("\u0008", "");
                }
                if ("b" == currentLine || currentLine.StartsWith("a:") || currentLine.StartsWith("i:"))
                {
                    // Not a word.
                    result.Add(currentLine);
                    index += 1;
                    joinNextWord = false;
                    continue;
                }
                // A word containing ':' splits into more than two pieces and is passed through
                // untouched, so only plain words are joined.
                var texts = currentLine.Split(new[] { ':' });
                if (texts.Length != 2)
                {
                    // Not a word.
                    result.Add(currentLine);
                    index += 1;
                    joinNextWord = false;
                    continue;
                }

                // Must be a word.
                string word0 = texts[1];
                // A word is kept unchanged unless it ends in a lone capital or the flag asks for a
                // join.
                if (!endsWithUpperCaseSingleCharacterRegex.IsMatch(word0) && !joinNextWord)
                {
                    result.Add(currentLine);
                    index += 1;
                    continue;
                }

                // Stylized Capital.
                joinNextWord = true;

                // Peek to see if this word needs joining to the next or previous.
                string stylizedCapWord = currentLine;
                // The candidate is the last line, so it is kept alone and the loop ends.
                if (index + 1 == lines.Length)
                {
                    // Not a match. No line follows to join.
                    result.Add(stylizedCapWord);
                    break;
                }
                currentLine = lines[index + 1];
                if ("b" == currentLine || currentLine.StartsWith("a:") || currentLine.StartsWith("i:"))
                {
                    // Not a match. Next line is not a word.
                    result.Add(stylizedCapWord);
                    result.Add(currentLine);
                    index += 2;
                    joinNextWord = false;
                    continue;
                }
                var nextTexts = currentLine.Split(new[] { ':' });
                if (nextTexts.Length != 2)
                {
                    // Not a match. Next line is not a word.
                    result.Add(stylizedCapWord);
                    result.Add(currentLine);
                    index += 2;
                    joinNextWord = false;
                    continue;
                }
                string word1 = nextTexts[1];
                // Without the leading marker, the next line is not consumed here; it is handled as
                // the current line on the next pass.
                if (!word1.StartsWith("\u0008"))
                {
                    // Not a match. Next word is not joined.
                    result.Add(stylizedCapWord);
                    index += 1;
                    joinNextWord = false;
                    continue;
                }

                // Validate locations.
                Rect rect0;
                // Both rectangles must parse and have positive size. A bad first rectangle keeps
                // only the first line and re-examines the next one; a bad second rectangle emits
                // both lines unchanged.
                if (!TryGetRectangle(texts[0], out rect0) || !(rect0.Width > 0.0) || !(rect0.Height > 0.0))
                {
                    // Invalid rectangles.
                    result.Add(stylizedCapWord);
                    index += 1;
                    joinNextWord = false;
                    continue;
                }
                Rect rect1;
                if (!TryGetRectangle(nextTexts[0], out rect1) || !(rect1.Width > 0.0) || !(rect1.Height > 0.0))
                {
                    // Invalid rectangles.
                    result.Add(stylizedCapWord);
                    result.Add(currentLine);
                    index += 2;
                    joinNextWord = false;
                    continue;
                }
                if (rect0.Left > rect1.Left)
                {
                    // Words could not be joined. This word would be merged to the left of the next one, which means they are most likely to be two words.
                    result.Add(stylizedCapWord);
                    index += 1;
                    joinNextWord = false;
                    continue;
                }

                // Update the joined word.
                const int indexOfWordToCombineWithPrevious = 1;
                word1 = word1.Remove(0, indexOfWordToCombineWithPrevious);
                var combinedLocation = rect0.Left + "," + Math.Min(rect0.Top, rect1.Top) + "," + rect1.Right + "," + Math.Max(rect0.Bottom, rect1.Bottom);
                var wordLine = combinedLocation + ":" + word0 + word1;
                result.Add(wordLine);
                index += 2;
                joinNextWord = false;
            }
            // Lines are rejoined with newlines so GetWordRectangles can parse the result exactly
            // as it would the raw script output.
            return string.Join("\n", result.ToArray());
        }

        /// <summary>
        /// Stores the size, scale and settings for later rendering and layout, then paginates with
        /// them. Returns the part's page count, including any blank page added to make it even, or
        /// 0 when nothing was laid out.
        /// </summary>
        public int PaginatePart(int partIndex, Size preferredPageSize, double outputScale, FlowRenderingSettings flowRenderingSettings)
        {
            PreferredPageSize = preferredPageSize;
            OutputScale = outputScale;
            RenderingSettings = flowRenderingSettings;
            return PaginatePart(partIndex);
        }

        /// <summary>
        /// Only sets a flag; running loops notice it on their next pump step and return without
        /// recording results.
        /// </summary>
        public void AbortRendering()
        {
            _renderingAborted = true;
        }

        /// <summary>
        /// Resolves a link target. An absolute URI becomes an external hyperlink; anything else is
        /// treated as "file#anchor" inside the book and mapped to a part index by file name alone,
        /// ignoring folders and case.
        /// </summary>
        private HyperlinkInfo CreateHyperlinkInfo(int currentPartIndex, IEnumerable<HotSpotLocation> locations, string targetUrl)
        {
            HyperlinkInfo hyperlink;
            if (Uri.IsWellFormedUriString(targetUrl, UriKind.Absolute))
            {
                // External link.
                hyperlink = new HyperlinkInfo(locations, targetUrl);
            }
            else
            {
                // Book link.
                int targetPartIndex = currentPartIndex;
                // Splits on the first '#' only. Example: with parts a.xhtml, b.xhtml and c.xhtml,
                // "Text/b.xhtml#s" counts one part before the match, giving part 1 and anchor "s",
                // while "#s" keeps the current part.
                var parts = targetUrl.Split(new[] {'#'}, 2);
                try
                {
                    var partFilename = Path.GetFileName(parts[0]);
                    if (!string.IsNullOrEmpty(partFilename))
                    {
                        // Counts the parts before the first one whose file name matches; if none
                        // matches, the count equals Parts.Count, one past the last part.
                        targetPartIndex = _epubFile.Parts.TakeWhile((part) =>
                            !Path.GetFileName(part.Filename).Equals(partFilename, StringComparison.OrdinalIgnoreCase)).Count();
                    }
                    string anchor = parts.Length == 2 ? parts[1] : null;
                    hyperlink = new HyperlinkInfo(locations, targetPartIndex, anchor);
                }
                catch (Exception)
                {
                    // Any failure while resolving drops the link; callers skip null results.
                    hyperlink = null;
                }
            }
            return hyperlink;
        }

        /// <summary>
        /// Maps an anchor id to a text position using anchors gathered during pagination. An empty
        /// id, or a paginated part with no anchors, gives the part's start. An out-of-range part,
        /// an unpaginated part or an unknown id gives TextPosition.Invalid. When ids repeat, the
        /// first recorded anchor wins.
        /// </summary>
        public TextPosition GetAnchorPosition(int partIndex, string anchorId)
        {
            if ((partIndex >= 0) && (partIndex < PartCount))
            {
                if (string.IsNullOrEmpty(anchorId))
                {
                    return new TextPosition(partIndex, 0, 0, 0);
                }
                var partInfo = GetPartInfo(partIndex);
                if (partInfo != null)
                {
                    if (partInfo.Anchors.Count == 0)
                    {
                        return new TextPosition(partIndex, 0, 0, 0);
                    }
                    AnchorInfo anchorInfo = partInfo.Anchors.FirstOrDefault(a => a.Id == anchorId);
                    if (anchorInfo != null)
                    {
                        return anchorInfo.TextPosition;
                    }
                }
            }
            return TextPosition.Invalid;
        }

        /// <summary>
        /// Estimates the bytes of one page bitmap at four bytes per pixel, with each side rounded
        /// and at least 1. Example: a 600 by 800 page at scale 1.5 is 900 by 1200, so 4,320,000
        /// bytes.
        /// </summary>
        public long GetPageMemoryConsumption(double outputScale)
        {
            int pageWidth = Math.Max(1, (int) Math.Round(PreferredPageSize.Width * outputScale));
            int pageHeight = Math.Max(1, (int) Math.Round(PreferredPageSize.Height * outputScale));
            return 4 * pageWidth * pageHeight;
        }

        /// <summary>
        /// Produces one page bitmap. It returns null when a render is already running, the part is
        /// not paginated, the page is out of range or rendering is aborted. The blank padding page
        /// is a frozen 1 by 1 bitmap, image-only parts are drawn straight from the image, and other
        /// parts are reloaded into the web view and captured once loading finishes.
        /// </summary>
        public BitmapSource RenderPage(int partIndex, int pageWithinPart, double outputScale, FlowRenderingSettings flowRenderingSettings)
        {
            BitmapSource page = null;
            if (_isRendering)
            {
                // If rendering overlaps it must be due to a timer that got kicked off even though a previous rendering is in process.
                // It is better to just not render any pages and let our timer reset do its thing than to attempt to queue up all rendering
                // requests coming from timers.
                return page;
            }
            EpubPartInfo partInfo = (EpubPartInfo)GetPartInfo(partIndex);
            if ((partInfo != null) && (pageWithinPart >= 0) && (pageWithinPart < partInfo.PageCount))
            {
                // The scale and settings passed here replace the stored ones, and
                // EnsureWebViewExists and LoadPart below use them.
                OutputScale = outputScale;
                RenderingSettings = flowRenderingSettings;
                if (partInfo.IsLastPageBlank && (pageWithinPart == partInfo.PageCount - 1))
                {
                    // Create an empty page to add to the document.
                    page = new WriteableBitmap(1, 1, 96, 96, PixelFormats.Bgr32, null);
                    page.Freeze();
                    return page;
                }
                if (partInfo.IsSingleImage)
                {
                    // Only page 0 of an image-only part has content; any other requested page
                    // yields null.
                    if ((pageWithinPart == 0) && (0 < partInfo.PageCount))
                    {
                        // This part is just an image.  Render the image centered on an empty page.
                        page = RenderSingleImagePart(partInfo);
                    }
                    return page;
                }

                // This is a normal content part.  It could have been paginated for a different target/margins/renderingSettings.
                EnsureWebViewExists();
                // Runs on this thread from inside UpdateWebView when the loaded part's
                // WebView_OnFinishLoading fires; clearing _isRendering at its end releases the
                // wait loop below.
                _finishLoadingAction = () =>
                {
                    // Example: with a scroll increment of 520, page 2 moves the first div 1040 px
                    // left; with five displayed pages the div is 2600 px minus one column gap
                    // wide, and the blank padding page is not counted.
                    double xPageOffset = pageWithinPart * partInfo.PageScrollIncrement;
                    int displayedPageCount = partInfo.PageCount - (partInfo.IsLastPageBlank ? 1 : 0);
                    var columnWidth = (int)Math.Round(displayedPageCount * partInfo.PageScrollIncrement - HtmlHelper.ColumnGap);
                    EvaluateBooleanExpression(string.Format("$('div:first').css({{ position: 'absolute', left: '-{0}px', width: '{1}px' }}); true", xPageOffset, columnWidth));
                    EvaluateDoubleExpression("$('div:first').offset().left");
                    // Captures the web view's current pixels; rows are stepped by the buffer's row
                    // span, which can differ from its width in bytes.
                    var renderBuffer = _webView.Render();
                    var sourceWidth = renderBuffer.GetWidth();
                    var sourceHeight = renderBuffer.GetHeight();
                    var sourceRowspan = renderBuffer.GetRowspan();
                    var sourcePtr = renderBuffer.GetBuffer();
                    // The page bitmap has the full page size, while the web view is that size less
                    // the margins.
                    var destinationWidth = (int)Math.Round(PreferredPageSize.Width * outputScale);
                    var destinationHeight = (int)Math.Round(PreferredPageSize.Height * outputScale);
                    var bitmap = CreateWriteableBitmap(destinationWidth, destinationHeight);
                    int marginX = (int)PageMargin.Left;
                    int marginY = (int)PageMargin.Top;
                    // Start of the copy is row marginY and column marginX of the back buffer, at
                    // four bytes per pixel; with the default margin, the first web view row lands
                    // on page row 100.
                    var destinationPtr = new IntPtr(bitmap.BackBuffer.ToInt64() + marginY * bitmap.BackBufferStride + marginX * 4);
                    if (sourceWidth > 0)
                    {
                        // Copies one web view row per page row; the destination advances by the
                        // bitmap's stride and the source by the render buffer's row span.
                        for (int i = 0; i < sourceHeight; i++)
                        {
                            NativeMethods.MemCopy(destinationPtr, sourcePtr, sourceWidth * 4);
                            destinationPtr = new IntPtr(destinationPtr.ToInt64() + bitmap.BackBufferStride);
                            sourcePtr = new IntPtr(sourcePtr.ToInt64() + sourceRowspan);
                        }
                    }
                    // After the raw writes, the whole bitmap is marked dirty and unlocked, then
                    // frozen so it can be handed to other threads.
                    bitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
                    bitmap.Unlock();
                    bitmap.Freeze();
                    page = bitmap;
                    _isRendering = false;
                };
                // Set before LoadPart so the loop below waits for the closure; an abort ends the
                // loop with page still null.
                _isRendering = true;
                LoadPart(partInfo.PartIndex);
                while(_isRendering && !_renderingAborted)
                {
                    UpdateWebView();
                    Thread.Sleep(_millisecondsToSleep);
                }
            }
            return page;
        }

        /// <summary>
        /// Returns the book's dedicated cover art if it exists at the fixed package path. Otherwise
        /// it lays out part 0 on a fixed 400 by 600 page at scale 0.5 with no margin, takes either
        /// the part's single image or its first page as the cover, and restores the previous page
        /// size, scale and margin.
        /// </summary>
        public BitmapSource GetCover()
        {
            const string coverFile = "/Documents/1/Other/TORVALIX/CoverArt.JPG";
            if (_epubFile.PartExists(coverFile))
            {
                using (Stream stream = _epubFile.ExtractStream(coverFile))
                {
                    return XpsDocumentAccess.CreateBitmapImage(stream);
                }
            }

            // This EPUB doesn't have a cover-art image so we need to repaginate and render using a default page size.
            Size preferredPageSize = PreferredPageSize;
            double outputScale = OutputScale;
            Thickness pageMargin = PageMargin;
            PreferredPageSize = _defaultCoverSize;
            OutputScale = 0.5;
            PageMargin = new Thickness(0);
            EnsureWebViewExists();
            PaginatePart(0);
            BitmapSource cover;
            if (_partInfos[0].IsSingleImage)
            {
                // The image path stored in the part info is relative to part 0's folder.
                var imageSource = Path.Combine(Path.GetDirectoryName(_epubFile.Parts[0].Filename), _partInfos[0].ImageSource);
                int width;
                int height;
                // The image is decoded twice: once to learn its pixel size, then again at half
                // that size, so a 1000 by 1500 image yields a 500 by 750 cover.
                using (var decryptedStream = _epubFile.ExtractDecryptedStream(imageSource))
                {
                    var image = ResourceMgr.CreateBitmapImage(decryptedStream);
                    width = image.PixelWidth / 2;
                    height = image.PixelHeight / 2;
                }
                using (var decryptedStream2 = _epubFile.ExtractDecryptedStream(imageSource))
                {
                    cover = ResourceMgr.CreateBitmapImage(decryptedStream2, width, height);
                }
            }
            else
            {
                // RenderPage at scale 1.0 replaces OutputScale, which is restored below along with
                // the other values.
                cover = RenderPage(0, 0, 1.0, RenderingSettings);
            }
            PreferredPageSize = preferredPageSize;
            OutputScale = outputScale;
            PageMargin = pageMargin;
            return cover;
        }

        /// <summary>
        /// Returns 0 for parts not yet paginated or since invalidated.
        /// </summary>
        public int GetPartPageCount(int partIndex)
        {
            PartInfo partInfo = GetPartInfo(partIndex);
            return (partInfo != null) ? partInfo.PageCount : 0;
        }

        /// <summary>
        /// Only looks up the cache and never paginates, so callers get null until PaginatePart has
        /// run for that index.
        /// </summary>
        public PartInfo GetPartInfo(int partIndex)
        {
            EpubPartInfo partInfo = null;
            _partInfos.TryGetValue(partIndex, out partInfo);
            return partInfo;
        }

        /// <summary>
        /// Draws an image-only part centered on a page of the current size and scale, shrinking the
        /// image but never enlarging it.
        /// </summary>
        private BitmapSource RenderSingleImagePart(EpubPartInfo partInfo)
        {
            EpubPart part = _epubFile.Parts[partInfo.PartIndex];
            var imageSource = Path.Combine(Path.GetDirectoryName(part.Filename), partInfo.ImageSource);
            int width, height;
            // The first decode only reads the image's pixel size.
            using (var stream = _epubFile.ExtractDecryptedStream(imageSource))
            {
                var sourceBitmap = ResourceMgr.CreateBitmapImage(stream);
                width = sourceBitmap.PixelWidth;
                height = sourceBitmap.PixelHeight;
            }
            int pageWidth = (int)(PreferredPageSize.Width * OutputScale);
            int pageHeight = (int)(PreferredPageSize.Height * OutputScale);
            // Example: a 1200 by 800 image on a 600 by 800 page gives min(1, 0.5, 1.0) = 0.5, so
            // it is drawn 600 by 400 at offset (0, 200).
            double scaleFactor = Math.Min(1.0, Math.Min((double)pageWidth / width, (double)pageHeight / height));
            int scaledWidth = (int)(width * scaleFactor);
            int scaledHeight = (int)(height * scaleFactor);
            int offsetX = (pageWidth - scaledWidth) / 2;
            int offsetY = (pageHeight - scaledHeight) / 2;
            var sourceRect = new Int32Rect(0, 0, scaledWidth, scaledHeight);
            using (var stream = _epubFile.ExtractDecryptedStream(imageSource))
            {
                BitmapImage scaledBitmap = ResourceMgr.CreateBitmapImage(stream, scaledWidth, scaledHeight);
                // Converted to Bgra32 so each pixel is four bytes, matching the 4 * offsetX used
                // for the destination offset.
                var convertedBitmap = new FormatConvertedBitmap(scaledBitmap, PixelFormats.Bgra32, null, 0);
                convertedBitmap.Freeze();
                var pageBitmap = CreateWriteableBitmap(pageWidth, pageHeight);
                int stride = pageBitmap.BackBufferStride;
                int offset = stride * offsetY + 4 * offsetX;
                var destinationPtr = new IntPtr(pageBitmap.BackBuffer.ToInt64() + offset);
                // CopyPixels is given only the bytes left after the starting offset, and writes
                // scaledHeight rows at the page stride.
                int destinationBufferSize = (stride * pageHeight) - offset;
                convertedBitmap.CopyPixels(sourceRect, destinationPtr, destinationBufferSize, stride);
                // As in RenderPage, the buffer is unlocked after the raw write and frozen so it
                // can be shared across threads.
                pageBitmap.Unlock();
                pageBitmap.Freeze();
                return pageBitmap;
            }
        }

        /// <summary>
        /// The three Evaluate helpers run a page script through the web view with the shared
        /// timeout and convert the result; the string form returns null for any non-string result,
        /// and callers read that as no data.
        /// </summary>
        private bool EvaluateBooleanExpression(string expression)
        {
            var result = _webView.ExecuteJavascriptWithResult(expression, string.Empty, _millisecondsToWaitForJavaScript);
            return result.ToBoolean();
        }

        private double EvaluateDoubleExpression(string expression)
        {
            var result = _webView.ExecuteJavascriptWithResult(expression, string.Empty, _millisecondsToWaitForJavaScript);
            return result.ToDouble();
        }

        private string EvaluateStringExpression(string expression)
        {
            var result = _webView.ExecuteJavascriptWithResult(expression, string.Empty, _millisecondsToWaitForJavaScript);
            return result.GetType() == JSValue.Type.String ? result.ToString() : null;
        }

        /// <summary>
        /// Lays out one part synchronously. It loads the part with PaginatePartFinishLoading as the
        /// finish action and pumps the web core until the callbacks clear _isPaginating. The
        /// resulting part info is padded with a sentinel block and, if needed, a blank page, then
        /// cached. Returns 0 without caching when the book is gone, the index is past the last
        /// part, the page is under one pixel in either direction, or the pass is aborted.
        /// </summary>
        private int PaginatePart(int partNumber)
        {
            int pageCount = 0;
            if ((_epubFile != null) && (partNumber < _epubFile.Parts.Count) && (PreferredPageSize.Width >= 1) && (PreferredPageSize.Height >= 1))
            {
                EnsureWebViewExists();
                _isPaginating = true;
                _paginatingPartIndex = partNumber;
                _finishLoadingAction = PaginatePartFinishLoading;
                LoadPart(partNumber);
                while (_isPaginating && !_renderingAborted)
                {
                    UpdateWebView();
                    Thread.Sleep(_millisecondsToSleep);
                }

                // An aborted pass records nothing: its part info is missing or an earlier part's.
                if (_renderingAborted)
                {
                    return pageCount;
                }

                if (_paginatingPartInfo != null)
                {
                    pageCount = _paginatingPartInfo.PageCount;
                }

                // Add a blank page if the page count is odd.
                var blockInfo = new BlockInfo(_paginatingPartInfo.Blocks.Count) {BlockRect = Rect.Empty};
                blockInfo.Words.Add(new WordInfo(string.Empty, Rect.Empty, false));
                _paginatingPartInfo.Blocks.Add(blockInfo);
                // Pages come in pairs. Example: five pages get a sixth, numbered one past the
                // highest page key, covering only the sentinel word and flagged as the blank last
                // page; with an even count, the last real page's range is stretched to end after
                // the sentinel instead.
                if ((pageCount % 2) != 0)
                {
                    int pageNumber = _paginatingPartInfo.PageInfos.Keys.Max() + 1;
                    var startTextPosition = new TextPosition(partNumber, blockInfo.BlockIndex, 0, 0);
                    var endTextPosition = new TextPosition(partNumber, blockInfo.BlockIndex, 1, 0);
                    _paginatingPartInfo.PageInfos.Add(pageNumber, new PageInfo(pageNumber, new TextRange(startTextPosition, endTextPosition)));
                    ++pageCount;
                    _paginatingPartInfo.IsLastPageBlank = true;
                }
                else
                {
                    int pageNumber = _paginatingPartInfo.PageInfos.Keys.Max();
                    TextRange textRange = _paginatingPartInfo.PageInfos[pageNumber].TextRange;
                    textRange.End = new TextPosition(partNumber, blockInfo.BlockIndex, 1, 0);
                    _paginatingPartInfo.PageInfos[pageNumber].TextRange = textRange;
                }

                // Replaces any earlier layout of this part.
                _partInfos[partNumber] = _paginatingPartInfo;
            }

            return pageCount;
        }

        /// <summary>
        /// One pump step. It lets the web core deliver its events, which can run the finish-loading
        /// and scroll-data callbacks on this thread, then serves at most one queued resource
        /// request. The queue lock is held while serving, so the web view's thread cannot enqueue
        /// in the meantime.
        /// </summary>
        private void UpdateWebView()
        {
            WebCore.Update();
            ResourceRequest resourceRequest;
            lock (_resourceRequestQueue)
            {
                if (_resourceRequestQueue.Count > 0)
                {
                    resourceRequest = _resourceRequestQueue.Dequeue();
                    ProcessResourceRequest(resourceRequest);
                }
            }
        }

        /// <summary>
        /// First half of pagination, run when the part finishes loading. A part made of a single
        /// image is finished here as one page; any other part asks the web view for scroll data,
        /// and pagination completes in WebView_OnGetScrollData during a later pump step.
        /// </summary>
        private void PaginatePartFinishLoading()
        {
            if (_renderingAborted)
            {
                _isPaginating = false;
                return;
            }

            // First, look for any image that comprises the entire part.
            string imageSource = EvaluateStringExpression("getOnlyImageSource()");
            // Percent-escaped sources are decoded with the book's href decoder before use.
            if ((imageSource != null) && (imageSource.Contains("%")))
            {
                imageSource = EpubFile.DecodeSrcOrHref(imageSource);
            }
            if (imageSource != null)
            {
                // No need to get the scroll size or head locations;  the entire part is an image.
                // Just create a single page with the image already resized and centered and with no scrolling.
                CreatePaginatingPartInfo(_paginatingPartIndex, imageSource, 0);
                // The single page covers only a sentinel block's empty word; this expects the new
                // part info to already hold page 0.
                var blockInfo = new BlockInfo(_paginatingPartInfo.Blocks.Count) {BlockRect = Rect.Empty};
                blockInfo.Words.Add(new WordInfo(string.Empty, Rect.Empty, false));
                _paginatingPartInfo.Blocks.Add(blockInfo);
                var startTextPosition = new TextPosition(_paginatingPartIndex, blockInfo.BlockIndex, 0, 0);
                var endTextPosition = new TextPosition(_paginatingPartIndex, blockInfo.BlockIndex, 1, 0);
                _paginatingPartInfo.PageInfos[0].TextRange = new TextRange(startTextPosition, endTextPosition);
                _isPaginating = false;
            }
            else
            {
                // Determine horizontal scroll ranges and lefts of words/images.
                _webView.RequestScrollData(string.Empty);
            }
        }

        private void CreatePaginatingPartInfo(int partIndex, string imageSource, double pageScrollIncrement)
        {
            // Note that the pageScrollIncrement also specifies the webViewWidth (pageWidth + HtmlHelper.ColumnGap).
            _paginatingPartInfo = new EpubPartInfo(partIndex) {ImageSource = imageSource, PageScrollIncrement = pageScrollIncrement};
        }

        /// <summary>
        /// Loads the part's HTML, prepared for the current web view size and settings, and records
        /// what was loaded. Loading is asynchronous: results arrive through the web view events
        /// while the caller pumps.
        /// </summary>
        private void LoadPart(int partNumber)
        {
            _epubPart = _epubFile.Parts[partNumber];
            var html = HtmlHelper.PrepareHtml(_epubPart, _stylesheetHelper, _webViewWidth, _webViewHeight, RenderingSettings);
            _webView.LoadHTML(html, "");
            _loadedPartIndex = partNumber;
            _loadedOutputScale = OutputScale;
            _loadedPageSize = PreferredPageSize;
            _loadedRenderingSettings = RenderingSettings;
        }

        /// <summary>
        /// Sizes the web view to the page area inside the margins at the current scale, creating it
        /// and hooking its three events on first use and resizing it afterwards. Example: a 600 by
        /// 800 page at scale 1 with the default margin gives a 600 by 650 view.
        /// </summary>
        private void EnsureWebViewExists()
        {
            _webViewWidth = (int)(PreferredPageSize.Width * OutputScale - PageMargin.Left - PageMargin.Right);
            _webViewHeight = (int)(PreferredPageSize.Height * OutputScale - PageMargin.Top - PageMargin.Bottom);
            if (_webView == null)
            {
                _webView = WebCore.CreateWebview(_webViewWidth, _webViewHeight);
                _webView.OnResourceRequest += WebView_OnResourceRequest;
                _webView.OnFinishLoading += WebView_OnFinishLoading;
                _webView.OnGetScrollData += WebView_OnGetScrollData;
            }
            else
            {
                _webView.Resize(_webViewWidth, _webViewHeight, true, 300);
            }
        }

        /// <summary>
        /// Runs on a thread other than the pumping one. A request under the base prefix is
        /// unescaped where possible, tied to the loaded part's folder and queued, then this thread
        /// sleeps until the pumping thread supplies a response or an error, or rendering is
        /// aborted. Any other URL, an error or an abort returns null.
        /// </summary>
        private ResourceResponse WebView_OnResourceRequest(object sender, WebView.ResourceRequestEventArgs e)
        {
            var url = e.request.getURL();
            if (url.StartsWith(_prefix))
            {
                var filename = url.Substring(_prefix.Length);
                try
                {
                    // An escape sequence that Uri cannot decode leaves the name as received.
                    filename = Uri.UnescapeDataString(filename);
                }
                catch (UriFormatException)
                {
                }
                var partPath = Path.GetDirectoryName(_epubPart.Filename);
                var resourceRequest = new ResourceRequest {PartPath = partPath, Filename = filename};

                // Because WebView_OnResourceRequest runs on a thread other than the main Awesomium thread,
                // send the request to another thread and wait for it to finish using a lock.
                lock (_resourceRequestQueue)
                {
                    _resourceRequestQueue.Enqueue(resourceRequest);
                }
                // The wait ends only when UpdateWebView serves this request or AbortRendering is
                // called.
                while (!_renderingAborted && resourceRequest.ResourceResponse == null && resourceRequest.Error == null)
                {
                    Thread.Sleep(_millisecondsToSleep);
                }
                if (resourceRequest.ResourceResponse != null)
                {
                    return resourceRequest.ResourceResponse;
                }
            }
            return null;
        }

        /// <summary>
        /// Serves one request on the pumping thread. The MIME type comes from the file name and
        /// defaults to application/octet-stream. Names with the resource prefix are tried among
        /// embedded resources first; otherwise, or if that finds nothing, the file is read from the
        /// book relative to the part's folder and then to its parent. Setting ResourceResponse or
        /// Error releases the waiting request thread.
        /// </summary>
        private void ProcessResourceRequest(ResourceRequest resourceRequest)
        {
            if (_renderingAborted)
            {
                return;
            }
            var mimeType = MimeTypeHelper.GetMimeTypeFromFilename(resourceRequest.Filename);
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = "application/octet-stream";
            }
            Stream stream = null;
            if (resourceRequest.Filename.StartsWith(ResourcePrefix))
            {
                // The requested resource is embedded in this assembly, e.g., Scripts\comprehension_questions.js
                var assembly = Assembly.GetExecutingAssembly();
                // A name like "[RESOURCE]Scripts/a.js" becomes the manifest name
                // "TORVALIX.Data.Documents.Rendering.Epub.Scripts.a.js".
                var resource = typeof (EpubPageRenderer).Namespace + "." + resourceRequest.Filename.Substring(ResourcePrefix.Length).Replace(@"/", ".");
                if (resource != null)
                {
                    stream = assembly.GetManifestResourceStream(resource);
                }
            }
            if (stream == null)
            {
                // Example: PartPath "Text" and the name "style.css" first try Text\style.css, then
                // Text\..\style.css.
                string resourceFile = Path.Combine(resourceRequest.PartPath, resourceRequest.Filename);
                if (_epubFile.PartExists(resourceFile))
                {
                    stream = _epubFile.ExtractDecryptedStream(resourceFile);
                }
                else // If the resource path wasn't found, try the parent folder for the resource.
                {
                    resourceFile = Path.Combine(Path.Combine(resourceRequest.PartPath, ".."), resourceRequest.Filename);
                    if (_epubFile.PartExists(resourceFile))
                    {
                        stream = _epubFile.ExtractDecryptedStream(resourceFile);
                    }
                }
            }

            if (stream != null)
            {
                // Copy the stream to a byte array then close the stream. The size of the byte array will be used by Awesomium.
                var streamBuffer = new byte[stream.Length];
                // The stream must report its Length, since the bytes are read into an array of
                // exactly that size.
                stream.CopyTo(new MemoryStream(streamBuffer));
                stream.Dispose();
                resourceRequest.ResourceResponse = new ResourceResponse(streamBuffer, mimeType);
            }
            else
            {
                // A missing resource is logged and recorded as an error, so the waiting thread
                // returns null.
                string message = string.Format("EpubPageRenderer could not find resource {0} in part {1}.", resourceRequest.Filename, resourceRequest.PartPath);
                LogHelper.WriteToLog(message);
                resourceRequest.Error = new Exception(message);
            }
        }

        /// <summary>
        /// Fires for every load: postProcessTables runs first, whether the load was for pagination
        /// or rendering, then the current finish action.
        /// </summary>
        private void WebView_OnFinishLoading(object sender, WebView.FinishLoadingEventArgs e)
        {
            EvaluateStringExpression("postProcessTables()");
            if (_finishLoadingAction != null)
            {
                _finishLoadingAction();
            }
        }


        /// <summary>
        /// Second half of pagination for parts that are not a single image. It creates the part
        /// info with a scroll increment of one web view width plus the column gap, gathers words,
        /// hyperlinks and media, then clears _isPaginating to end PaginatePart's loop. On abort it
        /// only clears the flag.
        /// </summary>
        private void WebView_OnGetScrollData(object sender, WebView.GetScrollDataEventArgs e)
        {
            if (_renderingAborted)
            {
                _isPaginating = false;
                return;
            }
            CreatePaginatingPartInfo(_paginatingPartIndex, null, _webViewWidth + HtmlHelper.ColumnGap);
            GetWordRectangles(_paginatingPartInfo);
            GetHyperlinkLocations(_paginatingPartInfo);
            GetMediaLocations(_paginatingPartInfo);
            _isPaginating = false;
        }

        /// <summary>
        /// Builds blocks, words, pages and anchors from getWordRectangles output after stylized
        /// capitals are joined. Lines are "b" for a new block, "a:alias" for an alias waiting for
        /// the next word, "i:rect:alt" for an image and "rect:word" for a word. Entries without a
        /// rectangle of positive size are skipped. Each kept word goes to the page given by its
        /// horizontal center, with its rectangle shifted into page coordinates.
        /// </summary>
        private void GetWordRectangles(EpubPartInfo partInfo)
        {
            string rectsValue = EvaluateStringExpression("getWordRectangles()");
            // Awesomium joins characters together for CSS stylized caps.  Our workaround looks for the word separator character and reassembles the words.
            rectsValue = EpubPageRenderer.JoinStylizedCaps(rectsValue);
            if (rectsValue != null)
            {
                // Starts true so the first placed word opens a block even when the output has no
                // leading "b".
                var blockStarting = true;
                // Aliases seen since the last placed text word; all of them point at the start of
                // the next text word.
                var aliases = new List<string>();
                foreach (var wordDetails in rectsValue.Split(new[] {'\n'}))
                {
                    if (wordDetails == "b")
                    {
                        // Starting a new block.
                        blockStarting = true;
                        continue;
                    }
                    if (wordDetails.StartsWith("a:"))
                    {
                        string alias = wordDetails.Substring(2);
                        if (alias.Length > 0)
                        {
                            aliases.Add(alias);
                        }
                        continue;
                    }

                    var isImage = false;
                    var altText = String.Empty;
                    var location = Rect.Empty;
                    // If the word is an image the format will be i:1,1,2,2:alt_text
                    if (wordDetails.StartsWith("i:"))
                    {
                        isImage = true;
                        var splitResult = wordDetails.Split(new[] {':'}, 3);
                        if (splitResult.Length == 3)
                        {
                            TryGetRectangle(splitResult[1], out location);
                            // Alt text is kept only in accessible mode; otherwise an image is
                            // placed as a word with empty text.
                            if (UserSettings.Instance.EnableAccessibleMode)
                                altText = splitResult[2];
                        }
                    }
                    else
                    {
                        // A split limit of 2 keeps any ':' inside the word text.
                        var splitResult = wordDetails.Split(new[] {':'}, 2);
                        if (splitResult.Length == 2)
                        {
                            TryGetRectangle(splitResult[0], out location);
                            altText = splitResult[1];
                        }
                    }

                    if (!location.IsEmpty && location.Width > 0.0 && location.Height > 0.0)
                    {
                        var blockInfo = partInfo.Blocks.LastOrDefault();
                        if (blockStarting || blockInfo == null)
                        {
                            // A new block gets the next block index and an empty rectangle that
                            // grows as its words are unioned in.
                            blockInfo = new BlockInfo(partInfo.Blocks.Count) {BlockRect = Rect.Empty};
                            partInfo.Blocks.Add(blockInfo);
                        }
                        // Example: with a scroll increment of 520, a word spanning x 1050 to 1090
                        // has center 1070 and lands on page 2; it is shifted left by 1040 to x 10,
                        // then moved by the left and top margins.
                        var wordCenter = (location.Left + location.Right) / 2;
                        var pageInfo = GetOrCreatePageInfo(partInfo, wordCenter);
                        // Words are placed only when their page is at or after PageCount - 1, as
                        // the part info reports it at this point.
                        if (pageInfo.PageWithinPart >= partInfo.PageCount - 1)
                        {
                            double horizontalOffset = pageInfo.PageWithinPart * partInfo.PageScrollIncrement;
                            location.Offset(PageMargin.Left - horizontalOffset, PageMargin.Top);

                            // Since new alt text has been added for math and table descriptions, parse and alter blocks for accessibility.
                            // Below is a regex that includes not only a space, but the special textformatting necessary to separate
                            // image description than is formatted for speach and not reader display.
                            if (isImage && UserSettings.Instance.EnableAccessibleMode)
                            {
                                // First, need to break up into segments that include the whole word, including the appropriate special formatting
                                const string wordbundles = @"([^\s-\u2014]+-?)|\u2014/g";
                                var matchResult = Regex.Matches(altText, wordbundles);
                                var first = true;
                                foreach (Match matchString in matchResult)
                                {
                                    // Every alt-text word shares the image's rectangle, and the
                                    // text positions advance by one word each.
                                    var tempWord = new WordInfo(matchString.Value, location, isImage ? first : false);
                                    blockInfo.Words.Add(tempWord);
                                    blockInfo.BlockRect = Rect.Union(blockInfo.BlockRect, location);
                                    var altImageMathTextStart = new TextPosition(partInfo.PartIndex, partInfo.Blocks.Count - 1, (blockInfo.Words.Count - 1), 0);
                                    var altImageMathTextEnd = new TextPosition(partInfo.PartIndex, partInfo.Blocks.Count - 1, (blockInfo.Words.Count), 0);
                                    pageInfo.TextRange = TextRange.Union(pageInfo.TextRange, new TextRange(altImageMathTextStart, altImageMathTextEnd));
                                    Rect newpageTextRect = pageInfo.TextRect;
                                    newpageTextRect.Union(blockInfo.BlockRect);

                                    // Only the first word of the description is marked as the image.
                                    first = false;
                                }
                            }
                            else
                            {
                                // Not an image block.  Should be straightforward blocks of words.
                                var wordInfo = new WordInfo(altText, location, isImage);
                                blockInfo.Words.Add(wordInfo);
                                blockInfo.BlockRect = Rect.Union(blockInfo.BlockRect, location);
                                var startTextStart = new TextPosition(partInfo.PartIndex, partInfo.Blocks.Count - 1, blockInfo.Words.Count - 1, 0);
                                var startTextEnd = new TextPosition(partInfo.PartIndex, partInfo.Blocks.Count - 1, blockInfo.Words.Count, 0);
                                pageInfo.TextRange = TextRange.Union(pageInfo.TextRange, new TextRange(startTextStart, startTextEnd));
                                pageInfo.TextRect.Union(blockInfo.BlockRect);

                                // Pending aliases attach only to text words, so an alias that
                                // comes before an image waits for the next text word.
                                if (aliases.Count > 0)
                                {
                                    foreach(string alias in aliases)
                                    {
                                        var aliasInfo = new AnchorInfo(alias, startTextStart);
                                        partInfo.Anchors.Add(aliasInfo);
                                    }
                                    aliases.Clear();
                                }
                            }
                            blockStarting = false;
                        }
                    }
                }
                // Aliases left after the last word point to the end of the text range of the final
                // entry in PageInfos.
                if (aliases.Count > 0)
                {
                    var textPos = partInfo.PageInfos.Last().Value.TextRange.End;
                    foreach (string alias in aliases)
                    {
                        var aliasInfo = new AnchorInfo(alias, textPos);
                        partInfo.Anchors.Add(aliasInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Reads getHyperlinkLocations output, one link per line: rectangles separated by ';', then
        /// ':' and the href. A link with any unparsable rectangle is dropped whole. Each rectangle
        /// is placed on the page of its horizontal center, so a link wrapping across a page break
        /// gets hot spots on both pages.
        /// </summary>
        private void GetHyperlinkLocations(EpubPartInfo partInfo)
        {
            string rectsValue = EvaluateStringExpression("getHyperlinkLocations()");
            if (rectsValue != null)
            {
                var lines = rectsValue.Split(new[] {'\n'});
                foreach (var line in lines)
                {
                    var texts = line.Split(new[] {':'}, 2);
                    if (texts.Length == 2)
                    {
                        var rects = GetRectangles(texts[0]);
                        if (rects != null)
                        {
                            // If the link spans multiple lines then we might have multiple HotSpotLocation objects in hotSpotLocations.
                            var hotSpotLocations = new List<HotSpotLocation>(rects.Count());
                            foreach (var rect in rects)
                            {
                                double center = rect.X + rect.Width/2;
                                int pageWithinPart = (int) Math.Floor(center/partInfo.PageScrollIncrement);
                                double horizontalOffset = pageWithinPart*partInfo.PageScrollIncrement;
                                rect.Offset(PageMargin.Left - horizontalOffset, PageMargin.Top);

                                var pageReference = new PageReference(partInfo.PartIndex, pageWithinPart);
                                var hotSpotLocation = new HotSpotLocation(pageReference, rect);
                                hotSpotLocations.Add(hotSpotLocation);
                            }
                            // Create an array of target parameters.
                            string targetValue = null;
                            string hrefValue = texts[1];
                            // Hrefs with a scheme are only unescaped; book-relative ones go
                            // through the book's href decoder before part lookup.
                            if (hrefValue.Contains(@"://"))
                            {
                                targetValue = Uri.UnescapeDataString(hrefValue);
                            }
                            else
                            {
                                targetValue = EpubFile.DecodeSrcOrHref(hrefValue);
                            }
                            HyperlinkInfo hyperlink = CreateHyperlinkInfo(partInfo.PartIndex, hotSpotLocations, targetValue);
                            if (hyperlink != null)
                            {
                                partInfo.Hyperlinks.Add(hyperlink);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads getMediaLocations output and adds one media entry per valid line, placed and
        /// shifted like hyperlink rectangles; the type letter "a" means audio and any other letter
        /// means video.
        /// </summary>
        private void GetMediaLocations(EpubPartInfo partInfo)
        {
            string rectsValue = EvaluateStringExpression("getMediaLocations()");
            if (rectsValue != null)
            {
                // Multiple locations can be separated by a newline.
                var lines = rectsValue.Split(new[] {'\n'});
                foreach (var line in lines)
                {
                    // Each location has the following format:  x,y,width,height:mediaType:mediaPath
                    var texts = line.Split(new[] {':'}, 3);
                    Rect rect;
                    // A split limit of 3 keeps colons in the media path; lines with an unparsable
                    // rectangle are skipped.
                    if (texts.Length == 3 && TryGetRectangle(texts[0], out rect))
                    {
                        double center = rect.X + rect.Width/2;
                        int pageWithinPart = (int) Math.Floor(center/partInfo.PageScrollIncrement);
                        double horizontalOffset = pageWithinPart*partInfo.PageScrollIncrement;
                        rect.Offset(PageMargin.Left - horizontalOffset, PageMargin.Top);

                        var pageReference = new PageReference(partInfo.PartIndex, pageWithinPart);
                        var hotSpotLocation = new HotSpotLocation(pageReference, rect);
                        var type = (texts[1] == "a") ? MediaType.Audio : MediaType.Video;
                        var source = texts[2];
                        var mediaInfo = new MediaInfo(hotSpotLocation, source, type, false);
                        partInfo.Media.Add(mediaInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a ';'-separated list with TryGetRectangle and returns null as soon as one entry
        /// fails, so callers treat the whole list as unusable.
        /// </summary>
        private static IEnumerable<Rect> GetRectangles(string rectanglesText)
        {
            var rectangleStrings = rectanglesText.Split(new[] { ';' });
            var rectangles = new List<Rect>(rectangleStrings.Length);
            foreach (var rectangleString in rectangleStrings)
            {
                Rect rect;
                if (TryGetRectangle(rectangleString, out rect))
                {
                    rectangles.Add(rect);
                }
                else
                {
                    return null;
                }
            }
            return rectangles;
        }

        /// <summary>
        /// Parses "left,top,right,bottom", four integers, into a Rect of that position and size.
        /// Example: "10,0,20,12" gives left 10, top 0, width 10 and height 12. Anything other than
        /// four integers, such as a decimal value, gives Rect.Empty and false.
        /// </summary>
        private static bool TryGetRectangle(string rectangleText, out Rect rect)
        {
            var numbers = rectangleText.Split(new[] {','});
            int left, top, right, bottom;
            if ((numbers.Length == 4) &&
                int.TryParse(numbers[0], out left) &&
                int.TryParse(numbers[1], out top) &&
                int.TryParse(numbers[2], out right) &&
                int.TryParse(numbers[3], out bottom))
            {
                rect = new Rect(left, top, right - left, bottom - top);
                return true;
            }
            rect = Rect.Empty;
            return false;
        }

        /// <summary>
        /// Maps a horizontal position to its page by dividing by the scroll increment, and creates
        /// that page on first use with an invalid text range that TextRange.Union then widens as
        /// words arrive.
        /// </summary>
        private static PageInfo GetOrCreatePageInfo(EpubPartInfo partInfo, double horizontalLocation)
        {
            int pageWithinPart = (int) Math.Floor(horizontalLocation/partInfo.PageScrollIncrement);
            PageInfo pageInfo = partInfo.GetPageInfo(pageWithinPart);
            if (pageInfo == null)
            {
                pageInfo = new PageInfo(pageWithinPart, TextRange.Invalid);
                partInfo.PageInfos[pageWithinPart] = pageInfo;
            }
            return pageInfo;
        }

        private void ReleaseWebView()
        {
            if (_webView != null)
            {
                // The view is disposed before the core is shut down.
                _webView.Dispose();
                _webView = null;
            }
            // The constructor entered the core whether or not a view was made, so the shutdown,
            // which also releases the WebCoreManager monitor, always runs (Dispose calls this once).
            _webCoreManager.Shutdown();
            GC.Collect();
        }

        /// <summary>
        /// Standard dispose pattern; all the work happens on the disposing path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once. Aborting first makes any loop still pumping return; clearing the book file
        /// makes PartCount 0 and TableOfContents null; releasing the view then shuts down the web
        /// core and releases the shared lock.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    AbortRendering();
                    _epubFile = null;
                    ReleaseWebView();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Holds its lock from Initialize to Shutdown, so renderers on different threads use the
        /// web core one at a time. A Monitor is owned by a thread, so Shutdown must run on the
        /// thread that called Initialize, and a second renderer created on the same thread
        /// re-enters the lock instead of blocking.
        /// </summary>
        private sealed class WebCoreManager
        {
            // Awesomium does not use locks internally, so this class serializes calls.
            private object _syncLock = new object();

            public void Initialize()
            {
                Monitor.Enter(_syncLock);
                WebCore.Config config = new WebCore.Config();
                WebCore.Initialize(config);
            }

            public void Shutdown()
            {
                WebCore.Shutdown();
                Monitor.Exit(_syncLock);
            }
        }

        /// <summary>
        /// Passed between threads: the web view's thread fills in the path and name, and the
        /// pumping thread sets a response or an error unless rendering was aborted.
        /// </summary>
        private sealed class ResourceRequest
        {
            public string PartPath { get; set; }
            public string Filename { get; set; }
            public ResourceResponse ResourceResponse { get; set; }
            public Exception Error { get; set; }
        }

        /// <summary>
        /// C runtime entry points; MemCopy copies each rendered row into the page bitmap.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr MemSet(IntPtr dest, int c, long count);

            [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr MemCopy(IntPtr dest, IntPtr src, long count);
        }
    }
}
