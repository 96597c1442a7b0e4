namespace TORVALIX.Web.Services
{
    /// <summary>
    /// Handles the end of a book source's search.
    /// </summary>
    public delegate void SearchCompletedEventHandler(object sender, SearchCompletedEventArgs e);
}
