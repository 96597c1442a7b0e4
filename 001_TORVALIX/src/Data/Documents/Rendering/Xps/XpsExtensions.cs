/*
 * Loads the supplementary XML parts stored under one package directory of an XPS book and exposes
 * them as document structure, audio sync, a table of contents, page labels, video hotspots and
 * converted old notes. Open must run first: it keeps the access object and reads the old notes,
 * page labels, video info and Flow/Sections.xml, then checks page coverage and builds audio sync.
 * Audio failures never escape Open; they are kept in AudioLoadError and AudioSync stays null. Each
 * part is one fixed page, so the pagination members return constants, and GetPartInfo reads word
 * geometry from the flow page files, caching the last part and the last file it read.
 */
namespace TORVALIX.Data.Documents.Rendering.Xps
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using TORVALIX.Data.Documents.Access;
    using TORVALIX.Data.Documents.Rendering.Xps.BookNotesCollection;
    using TORVALIX.Data.Documents.Rendering.Xps.FlowPages;
    using TORVALIX.Data.Documents.Rendering.Xps.ReferencesXml;
    using TORVALIX.Data.Documents.Rendering.Xps.RtxFile;
    using TORVALIX.Data.Documents.Rendering.Xps.SectionsXml;
    using TORVALIX.Data.Documents.Rendering.Xps.VideoContent;
    using TORVALIX.Data.Documents.Settings;
    using TORVALIX.Data.Documents.Structure;
    using TORVALIX.Error;
    using TORVALIX.Diagnostics;

    using AudioBookPage = TORVALIX.Data.Documents.Rendering.Xps.AudioXml.Page;
    using AudioBookPages = TORVALIX.Data.Documents.Rendering.Xps.AudioXml.Pages;

    #endregion

    /// <summary>
    /// Provides all the extensions like audio sync, read logic, bookmarks, annotations and fixes
    /// for XPS based book rendering. 
    /// </summary>
    public class XpsExtensions : IDocumentStructure, IAudioExtensions, IReadLogicExtensions, IConvertedOldNoteProvider, IPageLabeler
    {
        /// <summary>
        /// Root of every supplementary part path; each lookup below appends a relative path such as
        /// Flow/Sections.xml to it.
        /// </summary>
        private const string directoryPrefix = "/Documents/1/Other/TORVALIX/";

        #region Private Fields (7) 

        /// <summary>
        /// Set by Open; PartCount, the part lookups and the stream getters all go through it, so
        /// they need Open to have run first.
        /// </summary>
        private XpsDocumentAccess _xpsAccess;
        /// <summary>
        /// Deserialized Sections.xml; supplies the page ranges used for part lookup and the
        /// sections used for the table of contents.
        /// </summary>
        private SectionsXml.BookContents bookContents;
        /// <summary>
        /// One-entry cache: the PartInfo built last and the part index it belongs to. The starting
        /// value -1 matches no valid part, so the first call always builds.
        /// </summary>
        private PartInfo cachedPartInfo;
        private int _cachedPartIndex = -1;
        /// <summary>
        /// Source file name of the page range read last, paired with its deserialized flow pages,
        /// so consecutive parts in the same file reuse one deserialization.
        /// </summary>
        private String cachedSourceName;
        private FlowPages.Pages cachedFlowPages;
        /// <summary>
        /// Null when the book has no BookNotesCollection.xml; GetConvertedOldNote then returns null
        /// for every index.
        /// </summary>
        private BookNotesCollection.BookNotes oldBookNotes;
        private BookLocationCollection<TableOfContentsEntry> _tableOfContents;
        /// <summary>
        /// Page labels indexed by page. Null when neither Rights.xml nor PageNumbers.xml passed the
        /// confidence test, and then labels are one-based numbers.
        /// </summary>
        private string[] _folios;
        /// <summary>
        /// Video hotspots from VideoContent.xml, or an empty array when that part is missing;
        /// GetPartInfo filters them per part.
        /// </summary>
        private MediaInfo[] _mediaInfos;
        /// <summary>
        /// Set to true at the start of Open, before any part is read, and never cleared.
        /// </summary>
        private bool _hasReadLogic;

        #endregion Private Fields 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="XpsExtensions"/> class.
        /// </summary>
        public XpsExtensions()
        {

        }

        #endregion Constructors 

        #region Properties (12) 

        /// <summary>
        /// Gets the audio extensions.
        /// </summary>
        /// <value>The audio extensions.</value>
        public IAudioExtensions AudioExtensions
        {
            get { return this; }
        }

        /// <summary>
        /// Gets a value indicating whether audio sync info is available.
        /// </summary>
        public bool HasAudio
        {
            // False both when the book has no audio part and when loading failed, because
            // LoadAudioData leaves AudioSync null in either case.
            get { return AudioSync != null && AudioSync.Count > 0; }
        }

        /// <summary>
        /// Gets the audio sync info.
        /// </summary>
        /// <value>The audio sync.</value>
        public IDictionary<int, AudioPageSync> AudioSync { get; private set; }

        /// <summary>
        /// Gets any error encountered while loading audio extensions, or <c>null</c> if no 
        /// error occured.
        /// </summary>
        public Exception AudioLoadError { get; private set; }

        /// <summary>
        /// Gets the read logic extensions.
        /// </summary>
        /// <value>The read logic extensions.</value>
        public IReadLogicExtensions ReadLogicExtensions
        {
            get { return this; }
        }

        /// <summary>
        /// Gets a value indicating whether read logic is available.
        /// </summary>
        public bool HasReadLogic
        {
            get { return _hasReadLogic; }
        }

        /// <summary>
        /// Gets the read logic in the form of a table of contents.
        /// </summary>
        public BookLocationCollection<TableOfContentsEntry> TableOfContents
        {
            get
            {
                // Built on first access and then kept. If it is read before Open has set
                // bookContents, the empty collection is cached and later sections are never picked
                // up.
                if (_tableOfContents == null)
                {
                    // Sections with an empty name are left out. The rest are sorted by page and
                    // then by level, so on a shared page the lower level value comes first.
                    if (bookContents != null)
                        _tableOfContents =
                            new BookLocationCollection<TableOfContentsEntry>(
                                from section in bookContents.Sections.SectionsArray
                                where !string.IsNullOrEmpty(section.Name)
                                orderby section.PageIndex, section.Level
                                select new TableOfContentsEntry(section.Level, section.Name, section.PageIndex, null)
                                {
                                    PageIndex = section.PageIndex
                                });
                    else
                        _tableOfContents = new BookLocationCollection<TableOfContentsEntry>();
                }
                return _tableOfContents;
            }
        }

        /// <summary>
        /// Gets the number of parts in the data store.
        /// </summary>
        /// <value>The part count.</value>
        public int PartCount
        {
            // Each XPS page counts as one part.
            get { return _xpsAccess.PageCount; }
        }

        /// <summary>
        /// Gets a value indicating whether the pagination can change.
        /// </summary>
        public bool DoesPaginationChange
        {
            // Pages are fixed, which is why PaginatePart and GetPartPageCount report one page per
            // part.
            get { return false; }
        }
        #endregion Properties 

        #region Delegates and Events (0) 


        // Delegates (0) 


        // Events (0) 

        #endregion Delegates and Events 

        #region Methods (15) 

        // Public Methods (11) 

        /// <summary>
        /// Opens the specified document access. Load all the extensions
        /// </summary>
        /// <param name="xpsAccess">The document access.</param>
        public void Open(XpsDocumentAccess xpsAccess)
        {
            // Stored before any reads because the helper methods called below use the field, not
            // the parameter.
            _xpsAccess = xpsAccess; 
            _hasReadLogic = true;

            // Old notes are optional; without this part oldBookNotes stays null.
            string bookNotesCollectionPath =
                directoryPrefix + "BookNotes/BookNotesCollection.xml";
            if (xpsAccess.PartExists(bookNotesCollectionPath))
                oldBookNotes = xpsAccess.DeserializeXml<BookNotesCollection.BookNotes>(
                    bookNotesCollectionPath, false);

            // Everything else depends on Sections.xml; when it is missing, nothing more is loaded
            // and the method throws at the end.
            string filepath = directoryPrefix + "Flow/Sections.xml";
            bool exists = xpsAccess.PartExists(filepath);
            if (exists)
            {
                // Rights.xml is tried first. PageNumbers.xml is read only when Rights.xml is
                // absent, unreadable or labels too few pages.
                _folios = GetFoliosFromRightsXml() ??
                    GetFoliosFromPageNumbersXml();

                // Loaded before the sections, so after Open succeeds GetPartInfo finds a non-null
                // array to filter.
                _mediaInfos = GetMediaInfos();

                bookContents = xpsAccess.DeserializeXml<BookContents>(filepath, false);

                // Each part index from 0 to PartCount - 1 must lie inside some inclusive page
                // range. With 21 pages and ranges 0-9 and 11-20, part 10 fails and Open throws, so
                // later lookups can rely on every part having a source file.
                for (int i = 0; i < PartCount; ++i)
                    if (!bookContents.PageLocations.PageRangeArray.Any(pageRange => pageRange.Start <= i && pageRange.End >= i))
                        throw new ApplicationException(
                            string.Format(
                                "Book {0} does not contain complete page location information.", _xpsAccess.XpsUri));

                // Runs last because it reads bookContents.PageLocations. Audio errors are
                // recorded, not thrown, so they never stop Open.
                LoadAudioData();
                return;
            }

            throw new ApplicationException(string.Format(
                "Book {0} does not contain Flow/Sections.xml.", _xpsAccess.XpsUri));
        }

        /// <summary>
        /// Loads the audio data.
        /// </summary>
        /// <exception cref="ApplicationException">Book does not contain required page location information.</exception>
        private void LoadAudioData()
        {
            // Cleared first, so a failure at any later step leaves HasAudio false and only the
            // latest error visible.
            AudioSync = null;
            AudioLoadError = null;

            string filepath = directoryPrefix + "Audio/References.xml";
            // A book without References.xml simply has no audio and no error.
            bool exists = _xpsAccess.PartExists(filepath);
            if (!exists)
                return;

            try
            {
                // First load the pagination files in Flow object;
                // Later we'll check that the words in the audio RTX files are legit.
                Pages[] pages = new FlowPages.Pages[bookContents.PageLocations.PageRangeArray.Count];
                for (int iPages = 0; iPages < pages.Length; ++iPages)
                {
                    // The ranges are taken by position, so pages[i] holds the flow file of the
                    // i-th page range.
                    string pagesFilepath = directoryPrefix + "Flow/" + bookContents.PageLocations[iPages].Source;
                    pages[iPages] = _xpsAccess.DeserializeXml<Pages>(pagesFilepath, true);
                }

                // Load the .rtx files
                AudioReferences audioReferences =
                    _xpsAccess.DeserializeXml<AudioReferences>(filepath, false);

                filepath = directoryPrefix + "Audio/Audio.xml";
                AudioBookPages bookAudio =
                    _xpsAccess.DeserializeXml<AudioBookPages>(filepath, false);

                // One RtxCollection per reference; each is built from that reference's decrypted
                // timing file and its Index attribute.
                RtxCollection[] rtxCol = new RtxCollection[audioReferences.AudioReferenceArray.Count];
                for (int iAudioRef = 0; iAudioRef < rtxCol.Length; ++iAudioRef)
                {
                    int index = audioReferences[iAudioRef].Index;
                    using (Stream stream = _xpsAccess.GetDecryptedStream(
                        directoryPrefix + "Audio/" + audioReferences[iAudioRef].Timing.src, true))
                    {
                        rtxCol[iAudioRef] = new RtxCollection(stream, index);
                    }
                    // Only the first entry of each collection is checked. An empty collection
                    // makes First throw, and the catch below turns that into AudioLoadError.
                    Rtx testRtx = rtxCol[iAudioRef].First();
                    if (testRtx.ID == null)
                    {
                        // This book was created with an obsolete layout QA system
                        // which created obsolete audio data.
                        AudioLoadError = new MirevexFormatException(
                            "Audio load error: Obsolete audio data format.")
                        {
                            IsAudioDataObsolete = true,
                            IsSideLoaded = _xpsAccess.IsSideLoaded
                        };
                        LogHelper.WriteToLog(AudioLoadError.Message);
                        return;
                    }
                }

                // First add audio streams and offsets
                Dictionary<int, AudioPageSync> pageSyncDict =
                    new Dictionary<int, AudioPageSync>();
                AudioPageSync pageSync;
                // Audio.xml gives, for each page, the start time and audio file of each segment. A
                // page with no segments makes the [0] lookup throw, and a page listed twice makes
                // Add throw; both end in the catch.
                foreach (AudioBookPage pageRef in bookAudio.PageArray)
                {
                    pageSync = new AudioPageSync()
                    {
                        PageIndex = pageRef.PageIndex,
                        BegTime = pageRef.AudioSegmentArray[0].TimeOffset,
                    };

                    foreach (AudioXml.AudioSegment segment in pageRef.AudioSegmentArray)
                    {
                        // AudioRefIndex is used as a position in AudioReferenceArray, not matched
                        // against the Index attribute.
                        int index = segment.AudioRef.AudioRefIndex;
                        string streamName = audioReferences[index].Audio.src;
                        pageSync.AudioStreamNames.Add(streamName);
                        pageSync.AudioStreamOffsets.Add(segment.TimeOffset);
                        pageSync.AudioStreamFileIndices.Add(index);  // bug 16919: mp3 index may not be (segment index - 1)
                    }
                    pageSyncDict.Add(pageRef.PageIndex, pageSync);
                }

                // All timing entries are flattened into one list, which is scanned again for every
                // block that has words.
                List<Rtx> rtxList = rtxCol.SelectMany(t => t).ToList();
                IEnumerable<Rtx> rtxEnum = rtxList;
                foreach (Pages flowPages in pages)
                {
                    foreach (TORVALIX.Data.Documents.Rendering.Xps.FlowPages.Page page in flowPages.PageArray)
                    {
                        if (page.BlockCount == 0)
                            continue;
                        foreach (Block block in page.BlockArray)
                        {
                            if (block.WordCount == 0)
                                continue;
                            // Blocks on pages that Audio.xml does not list get no word sync and no
                            // block rectangle.
                            if (!pageSyncDict.ContainsKey(page.PageIndex))
                                continue;
                            pageSync = pageSyncDict[page.PageIndex];
                            Rect bounds = Rect.Empty;

                            // Timing entries are matched to this block by page index and block ID.
                            IEnumerable<Rtx> list = rtxEnum.Where(rtx => rtx.PageIdx == page.PageIndex && rtx.BlockIdx == block.ID);
                            foreach (Rtx rtx in list)
                            {
                                // The entry's block index is checked against the page's block
                                // count, and its word index against that block's word count. One
                                // out-of-range pair aborts the whole load with an error instead of
                                // skipping the word.
                                if (rtx.BlockIdx >= page.BlockArray.Count() ||
                                    rtx.WordIdx >= page.BlockArray[rtx.BlockIdx].WordArray.Count())
                                {
                                    AudioLoadError = new MirevexFormatException(
                                        "Audio load error: One or more of the following RTX indices are incorrect: " +
                                        "page = " + page.PageIndex +
                                        ", block = " + rtx.BlockIdx +
                                        ", word = " + rtx.WordIdx)
                                    {
                                        IsAudioDataIncorrect = true,
                                        IsSideLoaded = _xpsAccess.IsSideLoaded
                                    };
                                    LogHelper.WriteToLog(AudioLoadError.Message);
                                    return;
                                }
                                // Each matched timing entry becomes one word sync, carrying its
                                // times, text, ID and audio file index plus the rectangle of the
                                // flow word it points at.
                                AudioWordSync wordSync = new AudioWordSync()
                                {
                                    BegTime = rtx.Time1,
                                    EndTime = rtx.Time2,
                                    PageIndex = page.PageIndex,
                                    Word = rtx.Word,
                                    WordID = rtx.ID,
                                    Rectangle =
                                        page.BlockArray[rtx.BlockIdx].WordArray[rtx.WordIdx].Rectangle,
                                    BlockId = rtx.BlockIdx,
                                    AudioFileIndex = rtx.AudioFileIndex  // bug 16919
                                };
                                pageSync.WordSync.Add(wordSync);
                                // Rect.Empty unioned with a first rectangle yields that rectangle,
                                // so bounds grows to cover every matched word in the block.
                                bounds.Union(page.BlockArray[rtx.BlockIdx].WordArray[rtx.WordIdx].Rectangle);
                            }
                            // EndTime follows the last word added so far, so after all blocks it
                            // holds the end of the page's final synced word.
                            if (pageSync.WordSync.Count > 0)
                                pageSync.EndTime = pageSync.WordSync[pageSync.WordSync.Count - 1].EndTime;
                            // Added even when no timing entry matched; in that case the bounds
                            // stay Rect.Empty.
                            pageSync.BlockRectangles.Add(new BlockBoundingRect(bounds, block.ID));
                        }
                    }
                }

                // Published only after every page is built, so callers never see a partial
                // dictionary.
                AudioSync = pageSyncDict;
            }
            catch (Exception e)
            {
                // Any exception, such as a missing part or a malformed file, is logged and kept in
                // AudioLoadError while AudioSync stays null.
                LogHelper.WriteToLog("Audio load error: Exception follows.");
                LogHelper.WriteToLog(e);
                AudioLoadError = e;
                // Then the audio is silently ignored; the way Mirevex works
            }
        }

        /// <summary>
        /// Gets the audio stream.
        /// </summary>
        /// <param name="streamName">Name of the stream.</param>
        /// <returns>Audio Stream</returns>
        public Stream GetAudioStream(string streamName)
        {
            // streamName is a path relative to the Audio directory, as given by an Audio src
            // attribute. Unlike the timing files, it is opened with GetStream, not
            // GetDecryptedStream.
            return _xpsAccess.GetStream(
                directoryPrefix + "Audio/" + streamName);
        }

        /// <summary>
        /// Invalidates the pagination.
        /// </summary>
        /// <param name="partIndex">Index of the part.</param>
        public void InvalidatePagination(int partIndex)
        {
        }

        /// <summary>
        /// Paginates the specified part.
        /// </summary>
        /// <param name="partIndex">Index of the part.</param>
        /// <param name="preferredPageSize">Size of the preferred page.</param>
        /// <param name="outputScale">The output scale.</param>
        /// <param name="flowRenderingSettings">The flow rendering settings.</param>
        /// <returns>
        /// The number of paginated pages.
        /// </returns>
        public int PaginatePart(int partIndex, Size preferredPageSize, double outputScale, FlowRenderingSettings flowRenderingSettings)
        {
            // Every part is one fixed page, so there is nothing to paginate.
            return 1;
        }

        /// <summary>
        /// Gets the part page count.
        /// </summary>
        /// <param name="partIndex">Index of the part.</param>
        public int GetPartPageCount(int partIndex)
        {
            // Matches PaginatePart: one page per part.
            return 1;
        }

        /// <summary>
        /// Gets the anchor position.
        /// </summary>
        /// <param name="partIndex">Index of the part.</param>
        /// <param name="anchorId">The anchor id.</param>
        public TextPosition GetAnchorPosition(int partIndex, string anchorId)
        {
            // Anchors are not resolved here; every id gives TextPosition.Invalid.
            return TextPosition.Invalid;
        }
        
        /// <summary>
        /// Gets the book content part info in a consistent way independent of data source.
        /// </summary>
        /// <param name="partIndex">Index of the part.</param>
        /// <returns>Part info</returns>
        public PartInfo GetPartInfo(int partIndex)
        {
            // A repeated request for the same part returns the same object. Null results are not
            // cached.
            if (_cachedPartIndex == partIndex)
                return cachedPartInfo;
            if (bookContents != null)
            {
                // The first page range containing the part decides which flow file is read.
                foreach (PageRange pageRange in bookContents.PageLocations.PageRangeArray)
                {
                    if (partIndex >= pageRange.Start && partIndex <= pageRange.End)
                    {
                        // The flow file is deserialized only when this range's source differs from
                        // the last one read; consecutive parts in one file share it.
                        if (pageRange.Source != cachedSourceName)
                        {
                            cachedSourceName = pageRange.Source;
                            String pagesPath = directoryPrefix + "Flow/" + pageRange.Source;
                            cachedFlowPages = _xpsAccess.DeserializeXml<Pages>(pagesPath, true);
                        }

                        // When deserialization gave nothing, the method reports no part info.
                        if (cachedFlowPages == null)
                            return null;

                        // A part missing from its flow file falls through to the null return.
                        foreach (FlowPages.Page page in cachedFlowPages.PageArray)
                        {
                            if (page.PageIndex == partIndex)
                            {
                                PartInfo partInfo = new PartInfo(partIndex);

                                // Builds one BlockInfo per block with its words, and a text range
                                // from the start of the page to just past the last word of the
                                // last block.
                                if (page.BlockArray.Count > 0)
                                {
                                    TextPosition textPositionEnd = 
                                        new TextPosition(partIndex, 0, 0, 0);
                                    Rect textRect = Rect.Empty; 
                               
                                    foreach (FlowPages.Block block in page.BlockArray)
                                    {
                                        BlockInfo blockInfo = new BlockInfo(block.ID);
                                        Rect blockRect = Rect.Empty;
                                        blockInfo.IsNoAudio = block.NoAudio;
                                        blockInfo.IsFolio = block.Folio;
                                        blockInfo.IsSurround = block.Surround;
                                        // blockRect ends as the union of the block's word
                                        // rectangles, and textRect as the union of all block
                                        // rectangles.
                                        foreach (FlowPages.Word word in block.WordArray)
                                        {
                                            WordInfo wordInfo = new WordInfo(
                                                word.Text, word.Rectangle, word.StartOfLine, word.EndOfLine, word.StartOfParagraph);
                                            blockInfo.Words.Add(wordInfo);
                                            blockRect.Union(word.Rectangle);
                                        }
                                        // If there's no words at all then make sure the block contains an empty word
                                        if (blockInfo.Words.Count == 0)
                                            blockInfo.Words.Add(new WordInfo(string.Empty, Rect.Empty, false));
                                        blockInfo.BlockRect = blockRect;
                                        partInfo.Blocks.Add(blockInfo);
                                        // With blocks of 3 and 4 words, the end position ends at
                                        // the second block's BlockIndex with word index 4, one
                                        // past its last word.
                                        textPositionEnd = new TextPosition(partIndex, blockInfo.BlockIndex, blockInfo.Words.Count, 0);
                                        textRect.Union(blockRect);
                                    }
                                    // Bug 5271: Add an empty word at the end of the document
                                    if (partIndex == this.PartCount - 1)
                                    {
                                        // On the book's last page the last block gets an extra
                                        // empty word. A last block of 4 words thus has 5, and the
                                        // end word index moves from 4 to 5.
                                        partInfo.Blocks.Last().Words.Add(new WordInfo(string.Empty, Rect.Empty, false));
                                        ++textPositionEnd.WordIndex;
                                    }
                                    partInfo.PageInfos[0].TextRange =
                                        new TextRange(
                                            new TextPosition(partIndex, 0, 0, 0),
                                            textPositionEnd);
                                    partInfo.PageInfos[0].TextRect = textRect;
                                }
                                else
                                {
                                    // If it doesn't contain any words add one empty word
                                    WordInfo blankWord = new WordInfo(string.Empty, Rect.Empty, false);
                                    // A page with no blocks gets block 0 holding one empty word,
                                    // so the range from word 0 to 1 still covers one word.
                                    // TextRect is left unset here.
                                    BlockInfo blankBlock = new BlockInfo(0) { BlockRect = Rect.Empty };
                                    blankBlock.Words.Add(blankWord);
                                    partInfo.Blocks.Add(blankBlock);
                                    // then return the consistent TextRange.
                                    TextPosition textPositionStart = new TextPosition(partIndex, 0, 0, 0);
                                    TextPosition textPositionEnd = new TextPosition(partIndex, 0, 1, 0);
                                    partInfo.PageInfos[0].TextRange =
                                        new TextRange(textPositionStart, textPositionEnd);
                                }

                                // A video belongs to the part given by the page reference of its
                                // first location.
                                partInfo.Media.AddRange(
                                    _mediaInfos.Where(mediaInfo => mediaInfo.Locations.First().PageReference.PartIndex == partIndex));

                                _cachedPartIndex = partIndex;
                                cachedPartInfo = partInfo;
                                return partInfo;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an old bookmark converted to an annotation.
        /// </summary>
        public AnnotationInfo GetConvertedOldNote(int index)
        {
            // Null when the book has no old notes or the index is past the last note. A negative
            // index goes on to the list indexer.
            if (oldBookNotes == null)
                return null;
            if (index >= oldBookNotes.BookNoteList.Count)
                return null;
            BookNote note = oldBookNotes.BookNoteList[index];
            // Parsed with the current culture's date rules.
            DateTime created = DateTime.Parse(note.Created);
            int charStartIndex = note.Start;
            int charEndIndex = note.End;
            // The note's page is resolved to page info and then to the part holding it; that
            // part's blocks supply the word counts used below.
            PageInfo pageInfo = DocumentStructureHelper.GetPageInfo(this, new PageReference(note.Page, 0));
            PartInfo partInfo = GetPartInfo(pageInfo.TextRange.Start.PartIndex);
            int wordStart = 0;
            int wordEnd = 0;
            // note.Start counts words across the whole page. Subtracting each block's word count
            // turns it into a block index plus a word index within that block. With blocks of 3
            // and 4 words, Start 5 becomes block 1, word 2. A value equal to a block's count moves
            // to the next block.
            while (charStartIndex >= partInfo.Blocks[wordStart].Words.Count)
            {
                charStartIndex -= partInfo.Blocks[wordStart].Words.Count;
                ++wordStart;
            }
            while (charEndIndex >= partInfo.Blocks[wordEnd].Words.Count)
            {
                charEndIndex -= partInfo.Blocks[wordEnd].Words.Count;
                ++wordEnd;
            }
            // The end word index gets one added, so the range ends after the last noted word. For
            // example, End 2 inside block 0 gives an end of word 3.
            AnnotationInfo converted = new AnnotationInfo()
                {
                    PageIndex = note.Page,
                    Created = created,
                    Note = note.Text,
                    TextRange = new TextRange(
                        new TextPosition(note.Page, wordStart, charStartIndex, 0),
                        new TextPosition(note.Page, wordEnd, charEndIndex + 1, 0)),
                    Text = note.LocText
                };
            // Only attachments typed Link or Image are carried over; any other type is dropped.
            foreach (TORVALIX.Data.Documents.Rendering.Xps.BookNotesCollection.Attachment attachment in note.Attachments)
            {
                if (attachment.Type == "Link")
                {
                    LinkAttachment linkAttachment =
                        new LinkAttachment()
                        {
                            Type = attachment.Type,
                            Data = attachment.Data,
                            Link = attachment.Link
                        };
                    converted.LinkAttachments.Add(linkAttachment);
                }
                else if (attachment.Type == "Image")
                {
                    ImageAttachment imageAttachment =
                        new ImageAttachment()
                        {
                            Type = attachment.Type,
                            Data = attachment.Data,
                            Image = attachment.Image
                        };
                    converted.ImageAttachments.Add(imageAttachment);
                }
            }
            return converted;
        }

        /// <summary>
        /// Gets the page label for the specified page index.
        /// </summary>
        /// <param name="pageIndex">Page index.</param>
        /// <returns>Page label</returns>
        public string GetPageLabel(int pageIndex)
        {
            // A page inside the folio array gets its entry, which is null when no valid element
            // labeled that page. Other pages, or all pages when no folios loaded, get a one-based
            // number: page index 4 gives "5".
            if (_folios != null && pageIndex >= 0 && pageIndex < _folios.Length)
                return _folios[pageIndex];

            return (pageIndex + 1).ToString();
        }

        // Private Methods (4) 

        private string[] GetFoliosFromRightsXml()
        {
            // Reads folio labels from the first Pages element in Rights.xml. Any exception, such
            // as an unreadable stream or malformed XML, ends in a null return, so Open falls back
            // to PageNumbers.xml.
            try
            {
                if (_xpsAccess.PartExists(directoryPrefix + "Rights.xml"))
                {
                    using (XmlReader reader = XmlReader.Create(
                            _xpsAccess.GetDecryptedStream(
                            directoryPrefix + "Rights.xml", true)))
                    {
                        XDocument rightsDocument = XDocument.Load(reader);

                        XElement pages = rightsDocument.Descendants("Pages").FirstOrDefault();
                        if (pages != null)
                        {
                            // Rather than just declaring an array and assigning it to the Folio list,
                            // we'll perform a basic confidence test.
                            string[] folios = new string[_xpsAccess.PageCount];
                            int validValueCount = 0;

                            foreach (XElement page in pages.Elements("Page"))
                            {
                                // An element is skipped unless it has a non-empty Folio and an
                                // Index from 0 to PageCount - 1. A repeated Index overwrites the
                                // earlier label and is counted again.
                                string label = (string)page.Attribute("Folio");
                                int? index = (int?)page.Attribute("Index");
                                if (!string.IsNullOrEmpty(label) &&
                                    index != null && index >= 0 && index < folios.Length)
                                {
                                    folios[index.Value] = label;
                                    ++validValueCount;
                                }
                            }

                            // More than half the pages must be labeled. With 10 pages, 10 / 2 is
                            // 5, so 6 valid elements are needed; with 9 pages, integer division
                            // gives 4, so 5 are needed.
                            string[] returnValue = validValueCount > _xpsAccess.PageCount / 2 ? folios : null;

                            return returnValue;
                        }
                    }
                }
            }
            catch { }
            // Also reached when Rights.xml or its Pages element is missing.
            return null;
        }

        /// <summary>
        /// Turns each entry of EnhancedContent/VideoContent.xml into a video MediaInfo. Its hotspot
        /// is the entry's display region on its page, and its path is relative to EnhancedContent.
        /// Returns an empty array when the part is absent; deserialization errors propagate to
        /// Open.
        /// </summary>
        private MediaInfo[] GetMediaInfos()
        {
            string enhancedContentDirectory = directoryPrefix + "EnhancedContent/";
            string videoContentFile = enhancedContentDirectory + "VideoContent.xml";

            if (_xpsAccess.PartExists(videoContentFile))
            {
                VideoInfos videoInfos = _xpsAccess.DeserializeXml<VideoInfos>(
                     videoContentFile, false);
                List<MediaInfo> mediaInfos = new List<MediaInfo>(
                    videoInfos.VideoInfosList.VideoInfoArray.Count);

                foreach (TORVALIX.Data.Documents.Rendering.Xps.VideoContent.VideoInfo videoInfo in videoInfos.VideoInfosList.VideoInfoArray)
                {
                    PageReference pageReference = new PageReference(videoInfo.Page, 0);
                    // Rect takes left, top, width and height, in the same order as the display
                    // region fields.
                    Rect bounds = new Rect(
                        (double)videoInfo.DisplayRegionLeft,
                        (double)videoInfo.DisplayRegionTop,
                        (double)videoInfo.DisplayRegionWidth,
                        (double)videoInfo.DisplayRegionHeight);
                    HotSpotLocation hotspot = new HotSpotLocation(pageReference, bounds);
                    MediaInfo mediaInfo = new MediaInfo(
                        hotspot,
                        Path.Combine(enhancedContentDirectory, videoInfo.NavigateUri),
                        MediaType.Video,
                        true);
                    mediaInfos.Add(mediaInfo);
                }

                return mediaInfos.ToArray();
            }
            else
                return new MediaInfo[] { };
        }

        /// <summary>
        /// Applies the same more-than-half confidence test as the Rights.xml reader, but to
        /// PageNumbers.xml, opened through GetXmlReader, and counts Page elements found at any
        /// depth.
        /// </summary>
        private string[] GetFoliosFromPageNumbersXml()
        {
            try
            {
                string pageNumbersFile = directoryPrefix + "PageNumbers.xml";

                if (_xpsAccess.PartExists(pageNumbersFile))
                {
                    using (XmlReader reader = _xpsAccess.GetXmlReader(pageNumbersFile))
                    {
                        XDocument pageNumbersDocument = XDocument.Load(reader);

                        if (pageNumbersDocument != null)
                        {
                            // Rather than just declaring an array and assigning it to the Folio list,
                            // we'll perform a basic confidence test.
                            string[] folios = new string[_xpsAccess.PageCount];
                            int validValueCount = 0;

                            foreach (XElement page in pageNumbersDocument.Descendants("Page"))
                            {
                                // Folio is preferred; Label is used only when a Page element has
                                // no Folio attribute.
                                XAttribute folioAttribute = page.Attribute("Folio");
                                if (folioAttribute == null)
                                    folioAttribute = page.Attribute("Label");

                                string label = (string)folioAttribute;
                                int? index = (int?)page.Attribute("Index");
                                if (!string.IsNullOrEmpty(label) &&
                                    index != null && index >= 0 && index < folios.Length)
                                {
                                    folios[index.Value] = label;
                                    ++validValueCount;
                                }
                            }

                            string[] returnValue = validValueCount > _xpsAccess.PageCount / 2 ? folios : null;

                            return returnValue;
                        }
                    }
                }
            }
            catch { }
            // Reached when PageNumbers.xml is missing or reading it threw. _folios then stays null
            // and every label is a number.
            return null;
        }

        #endregion Methods 
    }
}
