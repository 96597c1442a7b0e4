using TORVALIX.Data;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// A free (public domain) book found by the free-book search; the library adds it as a download.
    /// </summary>
    public class FreeBook : Book
    {
    }
}
