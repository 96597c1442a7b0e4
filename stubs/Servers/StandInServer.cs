// Stand-in: a loopback HTTP server that hosts every stand-in service (see README, "Stand-ins").
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns.Servers
{
    /// <summary>
    /// Serves the stand-in services on http://localhost:PORT/.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IStandInService[] _services;
        private Thread _thread;

        /// <summary>
        /// The data the services answer from.
        /// </summary>
        public StandInData Data { get; } = new StandInData();

        /// <summary>
        /// The base address, ending with a slash.
        /// </summary>
        public string BaseUrl { get; private set; }

        public StandInServer()
        {
            _services = typeof(StandInServer).Assembly.GetTypes()
                .Where(t => typeof(IStandInService).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (IStandInService)Activator.CreateInstance(t))
                .ToArray();
        }

        /// <summary>
        /// Starts on the given port, or on a free one when the port is 0.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://localhost:" + port + "/";
            Data.BaseUrl = BaseUrl;
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "StandInServer" };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                if (!_services.Any(s => s.TryHandle(context, Data)))
                {
                    Reply(context, 404, "text/plain", "No stand-in service answers " + context.Request.Url.AbsolutePath);
                }
            }
            catch (Exception e)
            {
                try
                {
                    Reply(context, 500, "text/plain", e.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes a whole reply and closes it.
        /// </summary>
        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(body ?? string.Empty));
        }

        /// <summary>
        /// Writes a whole binary reply and closes it.
        /// </summary>
        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Reads the request body as text.
        /// </summary>
        public static string ReadBody(HttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }
    }
}
