/*
 * Defines what a viewer must expose so block-by-block reading can move through a document: the
 * current page, viewport and unzoomed page sizes, the page-to-viewport scale, which paging
 * directions are allowed, and each page's reading blocks. It also has calls to step between blocks
 * and to scroll and zoom onto a rectangle on a page.
 */
using System.Collections.Generic;
using System.Windows;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public enum BlockNavigateCommand
    {
        Exit, 
        Forward, 
        Backward, 
        Stay
    }

    public interface IBlockNavigatable
    {
        double PageNumber { get; }
        bool IsReadLogicActive { get; }
        bool IsPageForwardAllowed { get; }
        bool IsPageBackAllowed { get; }
        Size ViewportSize { get; }
        Size UnzoomedPageSize { get; }
        double ScaleForPagesToViewport { get; }
        bool IsPageOnScreen(int pageIndex);
        void BlockNavigate(BlockNavigateCommand command);
        void ScrollZoomToBlock(int pageIndex, Rect rect, double zoom);
        List<BlockInfo> GetReadingBlocksForReadLogic(int pageIndex);
    }
}
