using System;
using System.IO;
using System.Net;
using TORVALIX.Configuration;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Diagnostics;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    /// <summary>
    /// Serves the open book's decrypted media parts on http://localhost:{UserSettings.AVStreamPort}/
    /// so that a MediaElement can play them: the request path is the part path. Byte ranges are
    /// answered so that playback can seek.
    /// </summary>
    public class XpsAvStreamServer
    {
        private readonly IDocumentAccess _documentAccess;
        private HttpListener _listener;

        public XpsAvStreamServer(IDocumentAccess documentAccess)
        {
            _documentAccess = documentAccess;
        }

        /// <summary>
        /// Starts listening and answers each request on a pool thread.
        /// </summary>
        public void StartAsyncServer()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", UserSettings.Instance.AVStreamPort));
            _listener.Start();
            _listener.BeginGetContext(OnContext, _listener);
        }

        /// <summary>
        /// Stops listening; requests in progress end with an error on their side.
        /// </summary>
        public void StopAsyncServer()
        {
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Close();
            }
        }

        private void OnContext(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, listener);
            }
            catch (Exception)
            {
                // The listener was closed.
                return;
            }

            try
            {
                Serve(context);
            }
            catch (Exception e)
            {
                // The player dropped the connection, or the part could not be read.
                LogHelper.WriteToLog(e);
            }
            finally
            {
                context.Response.Close();
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string partPath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            if (_documentAccess.IsDisposed || !_documentAccess.PartExists(partPath))
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }

            using (Stream stream = _documentAccess.GetDecryptedStream(partPath, true))
            {
                long length = stream.Length;
                long start = 0;
                long end = length - 1;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
                {
                    // "bytes=first-last", "bytes=first-" or "bytes=-suffixLength"
                    string[] ends = range.Substring(6).Split(',')[0].Split('-');
                    long first, last;
                    if (ends[0].Length == 0 && long.TryParse(ends[1], out last))
                    {
                        start = Math.Max(0, length - last);
                    }
                    else if (long.TryParse(ends[0], out first))
                    {
                        start = first;
                        if (long.TryParse(ends[1], out last) && last < end)
                        {
                            end = last;
                        }
                    }
                    if (start > end)
                    {
                        response.StatusCode = 416;
                        response.AddHeader("Content-Range", "bytes */" + length);
                        return;
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, length));
                }

                response.ContentType = MimeTypeHelper.GetMimeTypeFromFilename(partPath) ?? "application/octet-stream";
                response.AddHeader("Accept-Ranges", "bytes");
                response.ContentLength64 = end - start + 1;
                if (context.Request.HttpMethod == "HEAD")
                {
                    return;
                }

                stream.Position = start;
                var buffer = new byte[64 * 1024];
                long remaining = end - start + 1;
                int read;
                while (remaining > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
                {
                    response.OutputStream.Write(buffer, 0, read);
                    remaining -= read;
                }
            }
        }
    }
}
