namespace TORVALIX.Configuration
{
    using System;
    using System.Net;

    /// <summary>
    /// A <see cref="WebClient"/> whose requests give up after <see cref="Timeout"/> milliseconds.
    /// </summary>
    public class MirevexWebClient : WebClient
    {
        /// <summary>
        /// The request timeout in milliseconds; 100 seconds, as for any web request, until set.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Creates a client with the default timeout.
        /// </summary>
        public MirevexWebClient()
        {
            Timeout = 100000;
        }

        /// <summary>
        /// Creates the request with this client's timeout.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
            }
            return request;
        }
    }
}
