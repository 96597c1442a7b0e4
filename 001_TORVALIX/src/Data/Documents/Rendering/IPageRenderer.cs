using System;
using System.Windows;
using System.Windows.Media.Imaging;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Draws the pages of an open book into bitmaps.
    /// </summary>
    public interface IPageRenderer : IDisposable
    {
        /// <summary>
        /// Structure of the book as this renderer lays it out.
        /// </summary>
        IDocumentStructure DocumentStructure { get; }

        /// <summary>
        /// Fixed page size, or null when pages take the size they are given.
        /// </summary>
        Size? PageSize { get; }

        /// <summary>
        /// Bytes one rendered page takes at the given scale.
        /// </summary>
        long GetPageMemoryConsumption(double outputScale);

        /// <summary>
        /// Renders a page of a part.
        /// </summary>
        BitmapSource RenderPage(int partIndex, int pageWithinPart, double outputScale, FlowRenderingSettings flowRenderingSettings);

        /// <summary>
        /// A cover image made from the book's first page.
        /// </summary>
        BitmapSource GetCover();

        /// <summary>
        /// Stops a rendering or pagination in progress on another thread.
        /// </summary>
        void AbortRendering();
    }
}
