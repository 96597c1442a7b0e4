namespace TORVALIX.Web.Services
{
    /// <summary>
    /// What a book source is asked to search for.
    /// </summary>
    public class SearchCriteria
    {
    }
}
