namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Gives the printed label (folio) of a page.
    /// </summary>
    public interface IPageLabeler
    {
        /// <summary>
        /// Label shown for the page with the given zero-based index.
        /// </summary>
        string GetPageLabel(int pageIndex);
    }
}
