namespace TORVALIX.Web.Services
{
    /// <summary>
    /// The books a book source found; each source fills its own result.
    /// </summary>
    public class SearchResult
    {
    }
}
