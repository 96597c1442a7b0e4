namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Guided zoom (read logic) data of a book.
    /// </summary>
    public interface IReadLogicExtensions
    {
        /// <summary>
        /// True when the book's blocks can be zoomed one by one.
        /// </summary>
        bool HasReadLogic { get; }
    }
}
