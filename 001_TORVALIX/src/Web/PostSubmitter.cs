using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace TORVALIX.Web
{
    /// <summary>
    /// Sends form items to a URL, as a query string (Get) or a form-encoded body (Post), and
    /// returns the reply's text.
    /// </summary>
    public class PostSubmitter
    {
        /// <summary>
        /// How the items are sent.
        /// </summary>
        public enum PostTypeEnum
        {
            Get,
            Post
        }

        /// <summary>
        /// The address to send to.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The form items.
        /// </summary>
        public NameValueCollection PostItems { get; private set; }

        /// <summary>
        /// How the items are sent; Post unless set.
        /// </summary>
        public PostTypeEnum Type { get; set; }

        public PostSubmitter()
        {
            PostItems = new NameValueCollection();
            Type = PostTypeEnum.Post;
        }

        /// <summary>
        /// Sends the items and returns the reply's body.
        /// </summary>
        public string Post()
        {
            var data = new StringBuilder();
            foreach (string key in PostItems.AllKeys)
            {
                if (data.Length > 0)
                {
                    data.Append('&');
                }
                data.Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(PostItems[key]));
            }
            HttpWebRequest request;
            if (Type == PostTypeEnum.Get)
            {
                request = (HttpWebRequest)WebRequest.Create(data.Length == 0 ? Url : Url + (Url.Contains("?") ? "&" : "?") + data);
                request.Method = "GET";
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                var bytes = Encoding.UTF8.GetBytes(data.ToString());
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
