namespace TORVALIX.Web.Services
{
    /// <summary>
    /// What a book source is asked to search for; each source reads its own criteria.
    /// </summary>
    public class SearchCriteria
    {
    }
}
