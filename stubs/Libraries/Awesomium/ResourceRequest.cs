// Stand-in for AwesomiumSharp.ResourceRequest (Awesomium 1.6), with only the members the program
// calls.
namespace AwesomiumSharp
{
    /// <summary>
    /// A request of a web view for one resource.
    /// </summary>
    public class ResourceRequest
    {
        private readonly string _url;

        internal ResourceRequest(string url)
        {
            _url = url;
        }

        /// <summary>
        /// The requested URL.
        /// </summary>
        public string getURL()
        {
            return _url;
        }
    }
}
