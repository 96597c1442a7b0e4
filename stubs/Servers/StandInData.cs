// Stand-in: the small data set of the stand-in servers (books, categories, accounts).
// Each service adds what it needs in its own part of this partial class.
namespace StandIns.Servers
{
    /// <summary>
    /// The data the stand-in services answer from. One instance per server; services lock it
    /// while they change it.
    /// </summary>
    public partial class StandInData
    {
        /// <summary>
        /// The address the server answers on, ending with a slash (for URLs it hands out).
        /// </summary>
        public string BaseUrl { get; set; }
    }
}
