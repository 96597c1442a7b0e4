using System;
using System.Linq;
using System.Net;

using System.Windows;
using System.Reflection;

namespace TORVALIX.Net
{
    public class ProxyHelper : DependencyObject
    {
        #region Fields

        public delegate bool CheckForProxyDelegate();

        private static IWebProxy proxy;

        #endregion
        
        #region Properties

        public static IWebProxy Proxy
        {
            get
            {
                return proxy;
            }
        }      

        #endregion

        public static bool SetupProxy(string proxyAddress, string username, string password)
        {
            return true;
        }       

        /// <summary>
        /// This method checks to see if we can make a request to Google's front page, not for any particular
        /// reason except that we know it will be there.      
        /// NOTE:  This method must be called from the UI thread!
        // if it is called from another thread it doesn't pop up the password dialog and so it times out
        /// </summary>
        /// <returns>true if a proxy is detected (can't reach google) and false if we can reach google (the common case)
        /// </returns>
        public static bool CheckForProxy()
        {
            bool proxyDetected = false;
            try
            {
                if (ConnectionHelper.IsConnected)
                {
                    var request = WebRequest.Create("http://www.google.com") as HttpWebRequest;
                    request.Method = "GET";
                    using (var response = request.GetResponse()) { }                   
                }
            }
            catch (WebException ex)
            {
                // A proxy is recognised only by "407" appearing in the message text, so this
                // depends on the exception's wording. Other failures are logged and count as no
                // proxy.
                if (ex.Message.Contains("407"))
                {
                    proxyDetected = true;
                }
                else if (ex.Status == WebExceptionStatus.ProxyNameResolutionFailure)
                {
                    Diagnostics.LogHelper.WriteToLog(ex);
                }
                else
                {
                    Diagnostics.LogHelper.WriteToLog(ex);
                }
            }

            return proxyDetected;
        }

        private static string GetProxyAddress(IWebProxy proxy)
        {
            // Reads the non-public "webProxy" field of the wrapper type by reflection. It returns
            // an empty string for any other proxy type, a missing field, a non-WebProxy value, or
            // a proxy without an address.
            if (proxy.GetType().Name.Equals("WebProxyWrapperOpaque"))
            {
                var webProxyInfo = proxy.GetType().GetMember("webProxy", BindingFlags.NonPublic | BindingFlags.Instance);
                if (webProxyInfo.Length > 0 && webProxyInfo[0].MemberType == MemberTypes.Field)
                {
                    object obj = ((FieldInfo)webProxyInfo[0]).GetValue(proxy);
                    if (obj != null && obj is WebProxy)
                    {
                        WebProxy webProxy = (WebProxy)obj;
                        if (webProxy.Address != null)
                        {
                            return webProxy.Address.AbsoluteUri;
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }

            return "";
        }
    }
}
