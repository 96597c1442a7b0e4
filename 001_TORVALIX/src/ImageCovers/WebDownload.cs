/*
 * WebClient whose requests time out after a given number of milliseconds, 10,000 by default; the
 * timeout is applied to each request as it is created.
 */
using System;
using System.Net;

namespace TORVALIX.ImageCovers
{
    public class WebDownload : WebClient
    {
        private int _timeout;
        public WebDownload()
        {
            _timeout = 10 * 1000;
        }

        public WebDownload(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = _timeout;
            return request;
        }
    }
}
