// Stand-in for AwesomiumSharp.WebView (Awesomium 1.6, not served by any registry), with only the
// members the program calls. It is a plain stand-in, not a web engine: it takes the HTML it is
// given, asks for every resource the HTML names through OnResourceRequest (on a thread of its own,
// as the engine does), reports the end of loading and its scroll data (the content is the size of
// the view), runs no scripts (every result is null) and renders a blank page of the view's size
// in the page's background colour (the first one set in its body).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace AwesomiumSharp
{
    /// <summary>
    /// An off-screen web view.
    /// </summary>
    public class WebView : IDisposable
    {
        private const string _baseUrl = "local://base_request.html/";
        private static readonly Regex _resourceRegex = new Regex("(?:src|href)\\s*=\\s*[\"']([^\"'#][^\"']*)[\"']", RegexOptions.IgnoreCase);
        private static readonly Regex _backgroundRegex = new Regex("background-color:\\s*#([0-9a-fA-F]{6})");
        private int _width;
        private int _height;
        private int _loadNumber;
        private bool _loaded;
        private bool _scrollDataRequested;
        private uint _background = 0xFFFFFFFF;
        private IntPtr _buffer;

        /// <summary>
        /// Answers a request for a resource; null when there is none.
        /// </summary>
        public delegate ResourceResponse ResourceRequestEventHandler(object sender, ResourceRequestEventArgs e);

        /// <summary>
        /// Handles the end of loading.
        /// </summary>
        public delegate void FinishLoadingEventHandler(object sender, FinishLoadingEventArgs e);

        /// <summary>
        /// Handles scroll data.
        /// </summary>
        public delegate void GetScrollDataEventHandler(object sender, GetScrollDataEventArgs e);

        /// <summary>
        /// Raised, off the pumping thread, for each resource the loaded page names.
        /// </summary>
        public event ResourceRequestEventHandler OnResourceRequest;

        /// <summary>
        /// Raised in <see cref="WebCore.Update"/> once the page and its resources are loaded.
        /// </summary>
        public event FinishLoadingEventHandler OnFinishLoading;

        /// <summary>
        /// Raised in <see cref="WebCore.Update"/> after <see cref="RequestScrollData"/>.
        /// </summary>
        public event GetScrollDataEventHandler OnGetScrollData;

        internal WebView(int width, int height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Data of a resource request.
        /// </summary>
        public class ResourceRequestEventArgs : EventArgs
        {
            /// <summary>
            /// The request.
            /// </summary>
            public readonly ResourceRequest request;

            internal ResourceRequestEventArgs(ResourceRequest request)
            {
                this.request = request;
            }
        }

        /// <summary>
        /// Data of the end of loading.
        /// </summary>
        public class FinishLoadingEventArgs : EventArgs
        {
        }

        /// <summary>
        /// The size of the content and the scroll position.
        /// </summary>
        public class GetScrollDataEventArgs : EventArgs
        {
            /// <summary>
            /// Content width and height in pixels, and the scroll position.
            /// </summary>
            public readonly int contentWidth, contentHeight, scrollX, scrollY;

            internal GetScrollDataEventArgs(int contentWidth, int contentHeight)
            {
                this.contentWidth = contentWidth;
                this.contentHeight = contentHeight;
            }
        }

        /// <summary>
        /// Loads a page from HTML text; relative addresses resolve against local://base_request.html/.
        /// </summary>
        public void LoadHTML(string html, string frameName)
        {
            int loadNumber = Interlocked.Increment(ref _loadNumber);
            _loaded = false;
            _scrollDataRequested = false;
            html = html ?? string.Empty;
            int body = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            var background = _backgroundRegex.Match(html, body < 0 ? 0 : body);
            _background = background.Success ? 0xFF000000 | Convert.ToUInt32(background.Groups[1].Value, 16) : 0xFFFFFFFF;
            var urls = new List<string>();
            foreach (Match match in _resourceRegex.Matches(html))
            {
                var url = match.Groups[1].Value;
                urls.Add(url.Contains(":") && !url.StartsWith("[") ? url : _baseUrl + url);
            }
            var thread = new Thread(() =>
            {
                foreach (var url in urls)
                {
                    var handler = OnResourceRequest;
                    if (loadNumber != _loadNumber)
                    {
                        return;
                    }
                    if (handler != null)
                    {
                        handler(this, new ResourceRequestEventArgs(new ResourceRequest(url)));
                    }
                }
                if (loadNumber == _loadNumber)
                {
                    _loaded = true;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Changes the size of the view.
        /// </summary>
        public void Resize(int width, int height, bool waitForRepaint, int repaintTimeoutMs)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Runs a script; the stand-in runs none, so the result is always null.
        /// </summary>
        public JSValue ExecuteJavascriptWithResult(string javascript, string frameName, int timeoutMs)
        {
            return new JSValue(null);
        }

        /// <summary>
        /// Asks for <see cref="OnGetScrollData"/> at the next update.
        /// </summary>
        public void RequestScrollData(string frameName)
        {
            _scrollDataRequested = true;
        }

        /// <summary>
        /// Renders the view: a blank page of its size in the page's background colour.
        /// </summary>
        public RenderBuffer Render()
        {
            int count = Math.Max(0, _width) * Math.Max(0, _height);
            if (_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_buffer);
            }
            var pixels = new int[count];
            for (int i = 0; i < count; i++)
            {
                pixels[i] = unchecked((int)_background);
            }
            _buffer = Marshal.AllocHGlobal(Math.Max(4, count * 4));
            Marshal.Copy(pixels, 0, _buffer, count);
            return new RenderBuffer(_buffer, Math.Max(0, _width), Math.Max(0, _height));
        }

        internal void Update()
        {
            if (_loaded)
            {
                _loaded = false;
                var finishLoading = OnFinishLoading;
                if (finishLoading != null)
                {
                    finishLoading(this, new FinishLoadingEventArgs());
                }
            }
            if (_scrollDataRequested)
            {
                _scrollDataRequested = false;
                var scrollData = OnGetScrollData;
                if (scrollData != null)
                {
                    scrollData(this, new GetScrollDataEventArgs(_width, _height));
                }
            }
        }

        /// <summary>
        /// Releases the view and its image.
        /// </summary>
        public void Dispose()
        {
            Interlocked.Increment(ref _loadNumber);
            WebCore.Remove(this);
            if (_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_buffer);
                _buffer = IntPtr.Zero;
            }
        }
    }
}
