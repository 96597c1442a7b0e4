// Stand-in for AwesomiumSharp.WebCore (Awesomium 1.6, not served by any registry), with only the
// members the program calls. It is no web engine: see WebView.
using System.Collections.Generic;

namespace AwesomiumSharp
{
    /// <summary>
    /// The engine core: creates web views and pumps their events on the calling thread.
    /// </summary>
    public static class WebCore
    {
        private static readonly List<WebView> _views = new List<WebView>();

        /// <summary>
        /// Start-up settings of the core.
        /// </summary>
        public class Config
        {
        }

        /// <summary>
        /// Starts the core.
        /// </summary>
        public static void Initialize(Config config)
        {
        }

        /// <summary>
        /// Stops the core and forgets its views.
        /// </summary>
        public static void Shutdown()
        {
            lock (_views)
            {
                _views.Clear();
            }
        }

        /// <summary>
        /// Raises the pending events of every view on the calling thread.
        /// </summary>
        public static void Update()
        {
            WebView[] views;
            lock (_views)
            {
                views = _views.ToArray();
            }
            foreach (var view in views)
            {
                view.Update();
            }
        }

        /// <summary>
        /// Creates an off-screen view of the given size in pixels.
        /// </summary>
        public static WebView CreateWebview(int width, int height)
        {
            var view = new WebView(width, height);
            lock (_views)
            {
                _views.Add(view);
            }
            return view;
        }

        internal static void Remove(WebView view)
        {
            lock (_views)
            {
                _views.Remove(view);
            }
        }
    }
}
