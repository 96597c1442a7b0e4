/*
 * Steps a reading view through a page one text block at a time, scrolling and zooming the view so
 * the current block fills most of the viewport. Navigate is the entry point. It clamps the zoom
 * and reloads the page's blocks when the tracked page has left the screen or on Stay. It then
 * decides whether the command runs off the current page, and otherwise picks the block rect and
 * zoom that are handed to the view through its dispatcher. Blocks come from the view's BlockInfo
 * list, are regrouped into paragraph XML elements, then split when taller than the viewport allows
 * and merged when neighbours fit together. Initialize must run before Navigate because it sets the
 * view and resets every piece of navigation state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// BlockNavigator
    /// </summary>
    public class BlockNavigator
    {
        /// <summary>
        /// Element and attribute names for the intermediate XML that GetBlocksWithParagraphs builds
        /// and that GetVisualBlockRect and AdjustVisualRectToWordBoundaries read back.
        /// </summary>
        private class blockElementNames
        {
           public const string BlockElement = "Block";
           public const string WordElement = "Word";
           public const string RectAttribute = "Rect";
           public const string TextAttribute = "Text";
           public const string StartOfParagraphAttribute = "StartOfParagraph";
           public const string ParagraphElement = "Paragraph";
           public const string LayoutBlockIDAttribute = "LayoutBlockID";
        }

        /// <summary>
        /// The view being navigated: it supplies page numbers, sizes, scales and reading blocks,
        /// and receives the scroll-and-zoom requests. Initialize sets it and Close clears it.
        /// </summary>
        private IBlockNavigatable mBlockNavigateInterface;
        /// <summary>
        /// Navigation rects for the current page in unzoomed page coordinates, as produced by
        /// GetBlocks; mPageBlockIndex indexes into this list.
        /// </summary>
        List<System.Windows.Rect> mPageBlocks;
        /// <summary>
        /// The whole current page as a rect at the origin, shown when a full-page view is used
        /// instead of a single block.
        /// </summary>
        System.Windows.Rect mFullPageBlock;
        /// <summary>
        /// Stays -1 until RespondToLayoutChange first reads the page from the view.
        /// </summary>
        int mPageIndex;
        /// <summary>
        /// Set when the page index has just changed and the new page has not been shown yet.
        /// UpdatePageZoom clears it, and while it is set the block index is not stepped.
        /// </summary>
        bool mIsNewPage;
        /// <summary>
        /// Current block on the page. Null when the page has no blocks; -1 means before the first
        /// block, so a Forward step lands on 0.
        /// </summary>
        int? mPageBlockIndex = null;
        /// <summary>
        /// Zoom factor from Initialize or SetScale; mPageZoom is derived from it on each
        /// navigation.
        /// </summary>
        double mPageZoomFactor = 0;
        double mPageZoom = 0;
        /// <summary>
        /// Last non-Stay command; a change of direction right after a full-page view forces a page
        /// turn.
        /// </summary>
        BlockNavigateCommand mPrevNavigateCommand;
        bool mShowFullPageAllowed = false;
        /// <summary>
        /// True while the last view produced was the full page rather than a single block.
        /// </summary>
        bool mIsLastShownFullPage = false;
        int? mMostRecentNavigatedBlockIndex = null;
        /// <summary>
        /// Set when the page edge is reached but the view does not allow turning; NavigateLocked
        /// then returns without scrolling.
        /// </summary>
        bool mCannotNavigateFurther = false;
        /// <summary>
        /// Point picked on the page; it is used once to start at the block containing it and then
        /// cleared.
        /// </summary>
        Point? mSelectedPointOnPage = null;
        int mSelectedPage;
        bool mIsBackNavigationPossibleInCurrentpage;
        /// <summary>
        /// IntializeData
        /// </summary>
        /// <param name="view"></param>
        /// <param name="pageZoomFactor"></param>
        public void Initialize(IBlockNavigatable view, double pageZoomFactor, Point? SelectedPoint, int selectedPage)
        {
            // Resets all per-session state; the -1 page index and null block index mark that no
            // page or block has been read yet.
            mBlockNavigateInterface = view;
            mPageZoomFactor = pageZoomFactor;
            mPageIndex = -1;
            mPageBlocks = null;
            mPageBlockIndex = null;
            mIsNewPage = false;
            mFullPageBlock = Rect.Empty;
            // Starting from Exit means the first Forward or Backward differs from the previous
            // command.
            mPrevNavigateCommand = BlockNavigateCommand.Exit;
            mShowFullPageAllowed = false;
            mIsLastShownFullPage = false;
            mCannotNavigateFurther = false;
            mSelectedPointOnPage = SelectedPoint;
            mSelectedPage = selectedPage;
            mIsBackNavigationPossibleInCurrentpage = false;
        }

        public void Close()
        {
            mBlockNavigateInterface = null;
        }
     
        public void SetScale(double scale)
        {
            // Takes effect on the next navigation, when NavigateLocked derives mPageZoom from it.
            mPageZoomFactor = scale;
        }

        public bool IsPrevNavigationPossibleInPage()
        {
            // True only when there is a current block past the first; a null index gives false.
            return (mPageBlockIndex != null && mPageBlockIndex > 0);
        }

        public bool IsNextNavigationPossibleInPage()
        {
            // Relies on mPageBlocks being loaded whenever mPageBlockIndex has a value; every path
            // that sets the index also loads the blocks.
            return (mPageBlockIndex != null && mPageBlockIndex < (mPageBlocks.Count - 1));
        }

        /// <summary>
        /// Navigates blocks orr paga depending on direction 
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public bool Navigate(BlockNavigateCommand command)
        {
            object lockObject = new object();
            lock (lockObject)
            {
                // The result is true when a new page must be shown first, and it is also kept in
                // mIsNewPage. In that case the next call does not step the index and shows the new
                // page's first block, or its last block when going back.
                mIsNewPage = NavigateLocked(command);
                // Stay re-shows the current position and is not recorded, so it never counts as a
                // change of direction.
                if (command != BlockNavigateCommand.Stay)
                {
                    mPrevNavigateCommand = command;
                }
                
            }

           return mIsNewPage;
        }

        public int GetPageNumber()
        {
            return mPageIndex;
        }

        /// <summary>
        /// Navigates to next screen block 
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        bool NavigateLocked(BlockNavigateCommand command)
        {
            //Get Window size
            Size viewportSize = mBlockNavigateInterface.ViewportSize;
            // Effective zoom is the caller's factor relative to the view's page-to-viewport scale,
            // clamped to 0.75–3.25; e.g. factor 2 with scale 0.5 gives 4, which is clamped to
            // 3.25.
            mPageZoom = Math.Max(
                            0.75, Math.Min(
                            3.25, mPageZoomFactor / mBlockNavigateInterface.ScaleForPagesToViewport));
            // Order matters: the page and blocks must be current before page-done detection reads
            // mPageBlockIndex and mPageBlocks.
            RespondToLayoutChange(command, viewportSize, mPageZoom);

            // A true result means the page changed or the index left the page, so the caller must
            // bring the page into view; no block scroll is queued then.
            if (DetectAndHandlePageDone(command, viewportSize, mPageZoom))
            {
                return true;
            }
            
            // The page edge was reached and turning is not allowed, so nothing moves.
            if (mCannotNavigateFurther)
            {
                return false;
            }

            // mPageZoom is passed by ref and may be reduced so the chosen rect fits; an empty rect
            // comes back when the index is out of range or an existing page has no blocks.
            Rect useRect = UpdatePageZoom(command,viewportSize, ref mPageZoom);
            
                        //Update page zoom, move current block position in, center and zoom it on screen
            Action act = () =>
             {
                 // The lambda reads mPageZoom when it runs, not when it is queued.
                 mBlockNavigateInterface.ScrollZoomToBlock(mPageIndex, useRect, mPageZoom);
             };

            (mBlockNavigateInterface as DependencyObject).Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input, act);

            // False tells Navigate the same page is kept. The scroll queued on the view's
            // dispatcher at Input priority runs after this returns, and reaching that dispatcher
            // requires the view to be a DependencyObject.
            return false;
        }

        void RespondToLayoutChange(BlockNavigateCommand command, Size viewportSize, double pageZoom)
        {
           
                // Reloads the page and its blocks when the tracked page has left the screen or on
                // Stay; otherwise the cached blocks are kept.
                if (!mBlockNavigateInterface.IsPageOnScreen(mPageIndex) || command == BlockNavigateCommand.Stay)
                {
                    // A page that left the screen, other than the initial -1, counts as new and
                    // starts at its first block.
                    if (!mBlockNavigateInterface.IsPageOnScreen(mPageIndex) && mPageIndex != -1)
                    {
                        mIsNewPage = true;
                        mPageBlockIndex = 0;
                    }
                    // A picked point overrides the view's page number and pins navigation to the
                    // picked page.
                    if (mSelectedPointOnPage != null)
                    {
                       mPageIndex = mSelectedPage;
                    }
                    else
                    {
                        // The view's page number is truncated to an int; if the page before it is
                        // still visible, that earlier page is used.
                        mPageIndex = (int)mBlockNavigateInterface.PageNumber;
                        if (mPageIndex > 0 && mBlockNavigateInterface.IsPageOnScreen(mPageIndex - 1))
                        {
                            mPageIndex--;
                        }
                    }
                    // Blocks are recomputed at the current zoom because the split height depends
                    // on it.
                    mPageBlocks = GetBlocks(mPageIndex, viewportSize, pageZoom);
                    if (mSelectedPointOnPage != null)
                    {
                        int n = FindNearestBlock();
                        mSelectedPointOnPage = null;
                        if (n >= 0)
                        {
                            // The index is set one before the block containing the point, so the
                            // Forward step in DetectAndHandlePageDone lands on that block; with no
                            // hit the index stays as it was.
                            mPageBlockIndex = (n - 1);
                        }
                    }
                  
                    // The full-page rect is rebuilt from the view's unzoomed size on every reload.
                    mFullPageBlock = new Rect(0, 0,
                                      mBlockNavigateInterface.UnzoomedPageSize.Width, mBlockNavigateInterface.UnzoomedPageSize.Height);
                    if (mPageBlockIndex == null)
                    {
                        // -1 places navigation before the first block, so the first Forward step
                        // lands on block 0.
                        mPageBlockIndex = -1;
                    }
                }
        }

        int FindNearestBlock()
        {
            // Returns the index of the first block whose rect contains the picked point, edges
            // included, or -1 if none does; no distance is measured.
            int nNearestBlockPos = -1;

            Point zoomedVisualCenter = new Point(-100, -100);
            if (mSelectedPointOnPage != null)
            {
                zoomedVisualCenter = (Point)mSelectedPointOnPage;
            }
            
            for (int i = 0; i < mPageBlocks.Count; i++)
            {
                Rect block = mPageBlocks[i];
                if (block.Top <= zoomedVisualCenter.Y && block.Bottom >= zoomedVisualCenter.Y &&
                    block.Left <= zoomedVisualCenter.X && block.Right >= zoomedVisualCenter.X)
                {
                    nNearestBlockPos = i;
                    break;
                }
            }
            return nNearestBlockPos;
        }

        /// <summary>
        /// Moves to the next or previous page when the current page's blocks are done,
        /// and advances the block index within the page otherwise.
        /// Returns true when a new page has to be shown.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="viewportSize"></param>
        /// <param name="pageZoom"></param>
        bool DetectAndHandlePageDone(BlockNavigateCommand command, Size viewportSize, double pageZoom)
        {
            // Set when a full page was just shown and the command must move straight to another
            // page.
            bool isBookMarkPageFullShown = false;
            // Becomes the return value: true when the newly chosen page is not on screen, so the
            // caller must bring it into view.
            bool isBookMarkPageNumberShown = false;

            // Cleared on each call; it is set again below only when a page turn is refused.
            mCannotNavigateFurther = false;

            //Check Navigation direction changed in last page was a full page
            if(command != BlockNavigateCommand.Stay)
            {
                // Reversing direction right after a full-page view turns the page instead of
                // stepping into blocks.
                if (command != mPrevNavigateCommand)
                {
                   if (mIsLastShownFullPage)
                   {
                       isBookMarkPageFullShown = true;
                   }
                }
                if (mIsLastShownFullPage)
                {
                    // A full-page view of a page without blocks has nothing to step through, so
                    // any move turns the page.
                    if (mPageBlocks.Count == 0)
                    {
                        isBookMarkPageFullShown = true;
                    }
                }
            }
            
            //detect when page is done
            if (command == BlockNavigateCommand.Forward)
            {
                // && binds tighter than ||, so the turn happens either at the last block of a page
                // that is neither new nor shown in full, or whenever the flag above forces it.
                if ((mPageBlockIndex == mPageBlocks.Count - 1)
                    && !mIsLastShownFullPage && !mIsNewPage || isBookMarkPageFullShown)
                {
                    // The view vetoes the turn; the position stays and NavigateLocked skips
                    // scrolling.
                    if (!mBlockNavigateInterface.IsPageForwardAllowed)
                    {
                        mCannotNavigateFurther = true;
                        return false;
                    }
                    mPageIndex = mPageIndex + 1;
                    isBookMarkPageFullShown = false;
                    mIsNewPage = true;
                    if (!mBlockNavigateInterface.IsPageOnScreen(mPageIndex))
                    {
                        isBookMarkPageNumberShown = true;
                    }
                    mPageBlocks = GetBlocks(mPageIndex, viewportSize, pageZoom);
                    Size size = mBlockNavigateInterface.UnzoomedPageSize;
                    mFullPageBlock = new Rect(0, 0, size.Width, size.Height);
                    // The new page starts at its first block, or at null if it has none.
                    mPageBlockIndex = (mPageBlocks.Count > 0) ? 0 : (int?)null;
                }

            }
            if (command == BlockNavigateCommand.Backward)
            {
                // Mirrors the Forward case: from block 0 the previous page is entered.
                if ((mPageBlockIndex == 0)
                    && !mIsLastShownFullPage && !mIsNewPage || isBookMarkPageFullShown)
                {
                    if (!mBlockNavigateInterface.IsPageBackAllowed)
                    {
                        mCannotNavigateFurther = true;
                        return false;
                    }
                    mPageIndex = mPageIndex - 1;
                    isBookMarkPageFullShown = false;
                    mIsNewPage = true;
                    if (!mBlockNavigateInterface.IsPageOnScreen(mPageIndex))
                    {
                        isBookMarkPageNumberShown = true;
                    }
                    mPageBlocks = GetBlocks(mPageIndex, viewportSize, pageZoom);
                    Size size = mBlockNavigateInterface.UnzoomedPageSize;
                    mFullPageBlock = new Rect(0, 0, size.Width, size.Height);
                    // Going back enters the previous page at its last block.
                    mPageBlockIndex = (mPageBlocks.Count > 0) ? mPageBlocks.Count - 1 : (int?)null;
                }
            }
            // Only an existing page that is not shown in full has its index stepped; a new page
            // keeps the index set above.
            if (!mIsNewPage && !mIsLastShownFullPage)
            {
                switch (command)
                {
                    case BlockNavigateCommand.Forward:
                        // .Value requires a current block at this point.
                        mPageBlockIndex = mPageBlockIndex.Value + 1;
                        break;
                    case BlockNavigateCommand.Backward:
                        mPageBlockIndex = mPageBlockIndex.Value - 1;
                        break;
                    case BlockNavigateCommand.Stay:
                        break;
                }

                //Restrict to max blocks
                if ((0 > mPageBlockIndex) || (mPageBlockIndex > mPageBlocks.Count - 1))
                {
                    // An index outside the list, e.g. -1 after a Stay before any Forward, ends the
                    // call with true and is not recorded.
                    return true;
                }

                // Recorded only for an in-range index.
                mMostRecentNavigatedBlockIndex = mPageBlockIndex;
            }
            return isBookMarkPageNumberShown;
        }

        Rect UpdatePageZoom(BlockNavigateCommand command, Size viewportSize, ref double pageZoom)
        {
            // Returns the rect to show in unzoomed page coordinates and adjusts pageZoom so it
            // fits; an empty rect means there is nothing to scroll to.
            Rect rect = Rect.Empty;
            //Special case handling when the tool goes to a next page,
            //and another last command detection should be ignored for current page.


            if (mPageBlocks.Count == 0 && !mIsNewPage && command != BlockNavigateCommand.Stay )
            {
                // An existing page without blocks has nothing to show unless the command is Stay.
                return rect;
            }

            //Restrict to max blocks
            if ((0 > mPageBlockIndex) || (mPageBlockIndex > mPageBlocks.Count - 1))
            {
                // An index outside the list, such as -1, leaves nothing to show.
                return rect;
            }

            // 1.0 means no shrink; it stays at 1.0 when mFullPageBlock is empty.
            double useZoom = 1.0;
            
            //Calculate what zoom will be necessary to show the block as large as can be on the page
            if (mShowFullPageAllowed)
            {
                // The full page is shown for a freshly entered page, or kept on Stay while it is
                // already shown.
                if (mIsNewPage ||
                    (command == BlockNavigateCommand.Stay && mIsLastShownFullPage))
                {
                    rect = mFullPageBlock;
                    
                    if (!rect.IsEmpty)
                    {
                        // The full page fits 99% of the viewport at the current page zoom, using
                        // the tighter of width and height.
                        double zoomWidth = .99 * viewportSize.Width / pageZoom / rect.Width;
                        double zoomHeight = .99 * viewportSize.Height / pageZoom / rect.Height;
                        useZoom = Math.Min(zoomWidth, zoomHeight);
                    }

                    mIsNewPage = false;
                    mIsLastShownFullPage = true;
                    mMostRecentNavigatedBlockIndex = null;
                }
                else
                {
                    rect = mPageBlocks[(int)mPageBlockIndex];
                    // The block zoom is how far 90% of the viewport fits the block at the current
                    // zoom and page scale; e.g. a 1000×800 viewport, pageZoom 2, scale 0.5 and a
                    // 1200×200 block give min(900/1200, 720/200) = 0.75.
                    double zoomWidth = .9 * viewportSize.Width / (pageZoom * mBlockNavigateInterface.ScaleForPagesToViewport) / rect.Width;
                    double zoomHeight = .9 * viewportSize.Height / (pageZoom * mBlockNavigateInterface.ScaleForPagesToViewport) / rect.Height;
                    useZoom = Math.Min(zoomWidth, zoomHeight);
                    mIsNewPage = false;
                    mIsLastShownFullPage = false;
                    mMostRecentNavigatedBlockIndex = mPageBlockIndex;
                }
            }
            else
            {
                // Same block fit as above when full-page views are disabled.
                rect = mPageBlocks[(int)mPageBlockIndex];
                double zoomWidth = .9 * viewportSize.Width / (pageZoom * mBlockNavigateInterface.ScaleForPagesToViewport) / rect.Width;
                double zoomHeight = .9 * viewportSize.Height / (pageZoom * mBlockNavigateInterface.ScaleForPagesToViewport) / rect.Height;
                useZoom = Math.Min(zoomWidth, zoomHeight);
                mIsNewPage = false;
                mIsLastShownFullPage = false;
                mMostRecentNavigatedBlockIndex = mPageBlockIndex;
            }
            
            //Cap to current zoom, since recalculating this way can cause too much zoom.
            if (useZoom < 1.0)
            {
                // Zoom is only ever reduced: with the 0.75 above, pageZoom 2 becomes 1.5, while a
                // block that would allow more zoom leaves pageZoom unchanged.
                pageZoom = pageZoom * useZoom;
            }

            if (pageZoom < 1.0)
            {
                // Floor of 1.0, which is above the 0.75 lower clamp that NavigateLocked applies.
                pageZoom = 1.0;
            }
            
            return rect;
        }

        /// <summary>
        /// Returns the number of the first block intersecting the rect,
        /// otherwise the first block, or null when there are no blocks
        /// </summary>
        /// <param name="blocks"></param>
        /// <param name="matchRect"></param>
        /// <returns></returns>
        int? GetBlockNumberFromSelection(List<Rect> blocks, Rect matchRect)
        {
            // An empty match rect skips the search and falls back to the first block.
            if (!matchRect.IsEmpty)
            {
                Rect rect = matchRect;
                for (int i = 0; i < blocks.Count; i++)
                {
                    if (blocks[i].IntersectsWith(rect))
                    {
                        return i;
                    }
                }
            }
            
            if (blocks.Count > 0)
            {
                return 0;
            }

            return null;
        }

        /// <summary>
        /// Find set of blocks of align with viewport area.
        /// The size of blocks needs to be get changed with given pagezoom size.
        /// The blocks which are larger than the page height, 
        /// need to be devided and place with in the page. 
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="viewport"></param>
        /// <param name="pageZoom"></param>
        /// <returns></returns>
        List<Rect> GetBlocks(int pageIndex, Size viewport, double pageZoom)
        {

          bool doNotReshape = false;
            // Tallest block, in page units, that fits 90% of the viewport height at this zoom;
            // e.g. height 800, pageZoom 2 and scale 0.5 give 720.
            double maximumBlockSize = .9 * viewport.Height / (pageZoom * mBlockNavigateInterface.ScaleForPagesToViewport);
            
            List<BlockInfo> blocks = mBlockNavigateInterface.GetReadingBlocksForReadLogic(pageIndex);
            if (blocks.Count > 0 && blocks[0].Words.Count > 0)
            {
                // A zero-width first word marks the blocks as layout-only: each block's own rect
                // is used and no splitting or merging is done.
                if (blocks[0].Words[0].WordRect.Width == 0)
                {
                    doNotReshape = true;
                }
            }
            // Blocks pass through XML paragraph elements, which GetVisualBlockRect reads back by
            // parsing their Rect attributes.
            var displayBlocks = GetBlocksWithParagraphs(blocks, doNotReshape);
            List<Rect> gtruthBlocks = GetVisualBlockRect(displayBlocks, maximumBlockSize, doNotReshape);

            Size unzoomedPageSize = mBlockNavigateInterface.UnzoomedPageSize;
            // With no blocks and full-page views disabled, the whole page becomes the single
            // block, so navigation always has one rect to stop on.
            if (gtruthBlocks.Count == 0 && !mShowFullPageAllowed)
            {
                mFullPageBlock = new Rect(0, 0, unzoomedPageSize.Width, unzoomedPageSize.Height);
                gtruthBlocks.Add(mFullPageBlock);
            }

            return gtruthBlocks;
        }

        IEnumerable<XElement> GetWordsFromBlockInfo(BlockInfo block)
        {
            // Builds one Word element per word, carrying its text, rect and paragraph-start flag
            // as strings; rects use invariant number formatting so Rect.Parse can read them back
            // in any culture.
            List<XElement> words = new List<XElement>();
            for (int wordindex = 0;
                wordindex < block.Words.Count; wordindex++)
            {
                XElement word = new XElement(blockElementNames.WordElement);
                word.SetAttributeValue(blockElementNames.TextAttribute,
                    block.Words[wordindex].Word);
                word.SetAttributeValue(blockElementNames.RectAttribute,
                            block.Words[wordindex].WordRect.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                word.SetAttributeValue(blockElementNames.StartOfParagraphAttribute,
                    block.Words[wordindex].IsStartOfPara.ToString());
                words.Add(word);
            }
            return words;
        }
        /// <summary>
        /// For each block, words are grouped into Paragraph elements that break before each word
        /// flagged as a paragraph start. Each paragraph's Rect is the union of its word rects, and
        /// the Block's Rect is the union of its paragraphs.
        /// </summary>
        IEnumerable<XElement> GetBlocksWithParagraphs(List<BlockInfo> blocks, bool doNotReshape)
        {
            var paraBlocks = new List<XElement>();
            var words = new List<XElement>();
            // Holds the current word's rect; it and paraRect are shared across loop turns and
            // reset explicitly where needed.
            var BlockRect = Rect.Empty;
            var paraRect = Rect.Empty;
            Rect wordRect;
            foreach (var block in blocks)
            {
                try
                {
                    wordRect = Rect.Empty;
                    // words collects this block's Paragraph elements and is reused for every
                    // block.
                    words.Clear();
                    // Layout-only mode: a single Paragraph carries the block's own rect and layout
                    // id, with no words.
                    if (doNotReshape)
                    {
                        wordRect = block.BlockRect;
                        XElement word = new XElement(blockElementNames.ParagraphElement);
                        word.SetAttributeValue(blockElementNames.RectAttribute,
                           wordRect.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                        word.SetAttributeValue(blockElementNames.LayoutBlockIDAttribute,
                           block.BlockIndex);
                        words.Add(word);
                        var elem = new XElement(blockElementNames.BlockElement, words);
                        elem.SetAttributeValue(blockElementNames.RectAttribute,
                         wordRect.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                        paraBlocks.Add(new XElement(elem));
                        continue;
                    }
                    var innerwords = GetWordsFromBlockInfo(block);
                    XElement paraElement = null;
                    foreach (var word in innerwords)
                    {
                        BlockRect = Rect.Parse(word.Attribute(blockElementNames.RectAttribute).Value);
                        bool isStartOfParagraph = false;
                        if (word.Attribute(blockElementNames.StartOfParagraphAttribute)!=null)
                        {
                            isStartOfParagraph = bool.Parse(word.Attribute(blockElementNames.StartOfParagraphAttribute).Value);
                        }
                        // The first word always opens a paragraph even if it is not flagged;
                        // unflagged words join the open one.
                        if (!isStartOfParagraph || paraElement == null)
                        {
                            if (paraElement == null)
                            {
                                paraElement = new XElement(blockElementNames.ParagraphElement, word);
                                paraRect = Rect.Empty;
                            }
                            else
                            {
                                paraElement.Add(word);
                            }
                            // Rect.Union with an empty rect yields the other rect, so the first
                            // word sets paraRect.
                            paraRect.Union(BlockRect);
                        }
                        else
                        {
                            // A flagged word closes the open paragraph, stamping its rect and
                            // layout block id, and starts a new paragraph with itself.
                            paraElement.SetAttributeValue(blockElementNames.RectAttribute,
                                          paraRect.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                            paraElement.SetAttributeValue(blockElementNames.LayoutBlockIDAttribute,
                                          block.BlockIndex);
                            words.Add(paraElement);
                            wordRect.Union(paraRect);
                            paraRect = Rect.Empty;
                            paraElement = new XElement(blockElementNames.ParagraphElement, word);
                            paraRect.Union(BlockRect);


                        }

                    }
                    // Closes the last paragraph; a block with no words has no paragraph here,
                    // throws, and is dropped by the catch below.
                    paraElement.SetAttributeValue(blockElementNames.RectAttribute,
                     paraRect.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    paraElement.SetAttributeValue(blockElementNames.LayoutBlockIDAttribute,
                                          block.BlockIndex);
                    words.Add(paraElement);
                    wordRect.Union(paraRect);
                    paraRect = Rect.Empty;
                    var btext = new XElement(blockElementNames.BlockElement, words);
                    btext.SetAttributeValue(blockElementNames.RectAttribute,
                        wordRect.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    paraBlocks.Add(new XElement(btext));
                }
                catch
                {
                    //Eat the Exceptions
                }
            }
            return paraBlocks;
        }


        /// <summary>
        /// Gets the current visual blocks that are less than the maximum height 
        /// and will split the blocks that are more than the visual height
        /// </summary>
        /// <param name="paraBlocks">collection of textblocks in the page</param>
        /// <param name="maxVisualBlockHeight">Max block height</param>
        /// <returns>collection of visual blocks that are less than the maximum height</returns>
        List<Rect> GetVisualBlockRect(IEnumerable<XElement> paraBlocks, double maxVisualBlockHeight, bool doNotReshape)
        {
            var visualBlockList = new List<Rect>();
            // Layout-only blocks are returned as they are, one rect per paragraph.
            if (doNotReshape)
            {
                foreach (XElement textBlock in paraBlocks)
                {
                    var paragraphs = textBlock.Elements(blockElementNames.ParagraphElement);
                    foreach (var paragraph in paragraphs)
                    {
                        Rect actualBlockRect = Rect.Parse(paragraph.Attribute(blockElementNames.RectAttribute).Value);
                        visualBlockList.Add(actualBlockRect);
                    }
                }
                return visualBlockList;
            }
            foreach (XElement textBlock in paraBlocks)
            {
                var paragraphs = textBlock.Elements(blockElementNames.ParagraphElement);
                foreach (var paragraph in paragraphs)
                {
                    Rect actualBlockRect = Rect.Parse(paragraph.Attribute(blockElementNames.RectAttribute).Value);
                    double blockRectheight = actualBlockRect.Height;
                    // A paragraph shorter than the limit becomes one navigation rect.
                    if (blockRectheight < maxVisualBlockHeight)
                    {

                        visualBlockList.Add(actualBlockRect);

                    }
                    else
                    {

                        var words = paragraph.Elements(blockElementNames.WordElement);
                        // Parts needed at full height; e.g. 250 against a limit of 100 gives 3.
                        int noparts = (int)Math.Ceiling(blockRectheight / maxVisualBlockHeight);
                        {
                            // Height left for the last part: 250 gives 50, so the parts are 100,
                            // 100 and 50.
                            double cutRect = actualBlockRect.Height - 
                                (noparts - 1) * maxVisualBlockHeight;
                            double bminusplusOne = maxVisualBlockHeight;
                            // A last part under a third of the limit is avoided by adding one part
                            // and making all parts equal: 210 leaves 10, so it becomes 4 parts of
                            // 52.5.
                            if (cutRect < .33 * maxVisualBlockHeight)
                            {
                                noparts = noparts + 1;
                                bminusplusOne = blockRectheight / noparts;
                            }
                            for (int i = 0; i < noparts; i++)
                            {
                                if (i < noparts - 1)
                                {
                                    var visualBlockRect = new Rect(actualBlockRect.Left,
                                            actualBlockRect.Top + i * bminusplusOne,
                                            actualBlockRect.Width, bminusplusOne);
                                    // Each part is widened to whole words so no line is cut at its
                                    // edges; neighbouring parts can then overlap.
                                    visualBlockRect = AdjustVisualRectToWordBoundaries(
                                        visualBlockRect, words);
                                    visualBlockList.Add(visualBlockRect);
                                }
                                else
                                {
                                    // The last part takes whatever height remains.
                                    var restofvisualBlockRect = new Rect(
                                        actualBlockRect.Left,
                                        actualBlockRect.Top + i * bminusplusOne,
                                        actualBlockRect.Width, actualBlockRect.Height -
                                        i * bminusplusOne);
                                    restofvisualBlockRect = AdjustVisualRectToWordBoundaries(
                                        restofvisualBlockRect, words);
                                    visualBlockList.Add(restofvisualBlockRect);
                                }
                            }
                        }
                    }

                }

            }
            //Union block if height is below minimum
            bool done = true;
            // Merge phase: passes repeat while the previous pass merged something, which is what
            // done records. Each merge replaces at least the pair i, i+1 with one rect, so the
            // list shrinks and the loop ends.
            while (done)
            {
                done = false;
                // For each adjacent pair, try to grow their union into one rect that stays within
                // the height limit.
                for (int i = 0; i < visualBlockList.Count - 1; i++)
                {
                    var newblockRect = visualBlockList[i];
                    newblockRect.Union(visualBlockList[i + 1]);
                    // uniqueList holds the blocks of the current candidate; its first and last
                    // entries are the edges checked for slight overlaps.
                    List<Rect> uniqueList = new List<Rect>();
                    uniqueList.Clear();
                    uniqueList.Add(visualBlockList[i]);
                    uniqueList.Add(visualBlockList[i + 1]);
                    while (true)
                    {
                        // Stop once the candidate is taller than the limit.
                        if (newblockRect.Height > maxVisualBlockHeight)
                        {
                            break;
                        }
                        List<Rect> intersectingBlocks = new List<Rect>();
                        List<int> intersectingBlocksIndex = new List<int>();
                        List<Rect> reIntersectingBlocks = new List<Rect>();
                        List<int> reIntersectingBlocksIndex = new List<int>();
                        Rect retRect = Rect.Empty;
                        // Collect every rect touching the candidate; those not fully inside it
                        // would widen it further.
                        foreach (var item in visualBlockList)
                        {
                            if (newblockRect.IntersectsWith(item))
                            {
                                intersectingBlocks.Add(item);
                                intersectingBlocksIndex.Add(visualBlockList.IndexOf(item));
                                retRect.Union(item);
                                if (!newblockRect.Contains(item))
                                {
                                    reIntersectingBlocks.Add(item);
                                    reIntersectingBlocksIndex.Add(visualBlockList.IndexOf(item));
                                }
                            }
                        }
                        //adjust the intersectingBlocks to the left and bottom if the left
                        // or bottom intersection is below 20%
                        List<Rect> restoreIntersectingBlocks = new List<Rect>();
                        // A rect that grazes the candidate's last block (its top inside that
                        // block) or first block (its bottom inside it) by less than 20% of the
                        // smaller height is left out rather than pulled in; e.g. an overlap of 3
                        // against heights 20 and 40 is under 4.
                        foreach (var item in reIntersectingBlocks)
                        {

                            //Right
                            if (item.Left <= uniqueList[uniqueList.Count - 1].Right)
                            {
                                if (item.Right >= uniqueList[uniqueList.Count - 1].Left)
                                {
                                    if (item.Top >= uniqueList[uniqueList.Count - 1].Top)
                                    {
                                        if (item.Top <= uniqueList[uniqueList.Count - 1].Bottom)
                                        {
                                            double intersectionX = Math.Min(item.Bottom, uniqueList[uniqueList.Count - 1].Bottom)
                                                - Math.Max(item.Top, uniqueList[uniqueList.Count - 1].Top);
                                            if (intersectionX < .2 * Math.Min(item.Height, uniqueList[uniqueList.Count - 1].Height))
                                            {
                                               intersectingBlocks.Remove(item);
	                                           intersectingBlocksIndex.Remove(visualBlockList.IndexOf(item));
                                              restoreIntersectingBlocks.Add(item);//adjust this block later
                                            }
                                        }
                                    }
                                }
                            }
                           
                            //Bottom
                            if (item.Left <= uniqueList[0].Right)
                            {
                                if (item.Right >= uniqueList[0].Left)
                                {
                                    if (item.Bottom <= uniqueList[0].Bottom)
                                    {
                                        if (item.Bottom >= uniqueList[0].Top)
                                        {
                                            double intersectionY = Math.Min(item.Bottom, uniqueList[0].Bottom)
                                                - Math.Max(item.Top, uniqueList[0].Top);
                                            if (intersectionY < .2 * Math.Min(item.Height, uniqueList[0].Height))
                                            {
                                                intersectingBlocks.Remove(item);
                                                intersectingBlocksIndex.Remove(visualBlockList.IndexOf(item));
                                                restoreIntersectingBlocks.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        foreach (var item in restoreIntersectingBlocks)
                        {
                            reIntersectingBlocks.Remove(item);
                            reIntersectingBlocksIndex.Remove(visualBlockList.IndexOf(item));
                        }
                        retRect = Rect.Empty;
                        // The candidate is rebuilt from the rects that remain.
                        foreach (var item in intersectingBlocks)
                        {
                            retRect.Union(item);
                        }

                        if (retRect.Height > maxVisualBlockHeight)
                        {
                            break;
                        }
                        // The rects must form the run i, i+1, … in list order; a gap stops work on
                        // this pair.
                        bool IsConsecutive = true;
                        int q = i;
                        foreach (var item in intersectingBlocksIndex)
                        {
                            if (item != q)
                            {
                                IsConsecutive = false;
                                break;
                            }
                            q = q + 1;
                        }
                        if (!IsConsecutive)
                        {
                            break;
                        }
                        // With nothing partly outside left, the run is replaced by its union at
                        // index i and the scan restarts from the beginning.
                        if (reIntersectingBlocks.Count == 0)
                        {
                            foreach (var item in intersectingBlocks)
                            {
                                visualBlockList.Remove(item);
                            }
                            visualBlockList.Insert(i, retRect);
                            done = true;
                            break;
                        }
                        // Otherwise the candidate grows to the new union and is checked again.
                        newblockRect = retRect;
                        uniqueList.Clear();
                        uniqueList.AddRange(intersectingBlocks);
                    }
                    if (done)
                    {
                       break;
                    }
                }
            }
            return visualBlockList;
        }

        /// <summary>
        /// Gets word boundaring for each polygon visualRect
        /// </summary>
        /// <param name="visualRect">Visual rect of polygon</param>
        /// <param name="words">IEnumerable of words in the paragraph</param>
        /// <returns>adjusted rect to word boundaries</returns>
        static private Rect AdjustVisualRectToWordBoundaries(Rect visualRect, IEnumerable<XElement> words)
        {
            // Word rects are parsed back from the Rect attributes written by
            // GetWordsFromBlockInfo.
            List<Rect> wordsBounds = new List<Rect>();
            foreach (XElement word in words)
            {
                Rect wordRect = Rect.Parse(word.Attribute(blockElementNames.RectAttribute).Value);
                wordsBounds.Add(wordRect);
            }

            {
                Rect returnrect = Rect.Empty;
                returnrect = visualRect;
                // Any word whose vertical span contains the rect's top or bottom edge is unioned
                // in, so the rect ends on whole lines; e.g. a rect from 100 to 200 and a word from
                // 190 to 210 give 100 to 210. Such a word can widen the rect horizontally too.
                foreach (Rect b in wordsBounds)
                {
                    if ((b.Bottom >= visualRect.Top) && (visualRect.Top >= b.Top))
                    {
                        returnrect.Union(b);
                    }
                    if ((b.Bottom >= visualRect.Bottom) && (visualRect.Bottom >= b.Top))
                    {
                        returnrect.Union(b);
                    }
                }
                return returnrect;
            }
        }
    }
}
