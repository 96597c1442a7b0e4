namespace TORVALIX.Web.Services
{
    /// <summary>
    /// What a book source's search found.
    /// </summary>
    public class SearchResult
    {
    }
}
