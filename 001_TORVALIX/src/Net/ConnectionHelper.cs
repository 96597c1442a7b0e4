/*
 * Tracks whether the machine is online in the static IsConnected flag and raises
 * IsConnectedChanged when it flips. The static constructor takes the first value from the native
 * connected-state query and subscribes to system network events. Availability changes set the flag
 * either way on the UI dispatcher, while address changes can only clear it. CreateHttpWebRequest
 * is a separate helper that shows an alert and returns null when the request cannot be created.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.IO;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Net
{
    public class ConnectionHelper
    {
        private delegate void NetworkAvailabilityChangedHandler(object sender, NetworkAvailabilityEventArgs e);

        [DllImport("wininet.dll", EntryPoint="InternetGetConnectedState")]
        private static extern Boolean InternetGetConnectedState(out Int32 Description, Int32 ReservedValue);

        /// <summary>
        /// After startup it is written only through the IsConnected setter, so every later change
        /// raises IsConnectedChanged.
        /// </summary>
        private static Boolean isConnected;

        static ConnectionHelper()
        {
            try
            {
                isConnected = CheckIsConnected();
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            }
            catch (Exception ex)
            {
                TORVALIX.Diagnostics.LogHelper.WriteToLog(ex);
            }
        }

        /// <summary>
        /// Sets the flag false when no non-loopback interface is up, when pinging a fixed public
        /// host throws, or when the reply is BadDestination. Any other reply, including a timeout,
        /// leaves the flag as it was, and this handler never sets it true.
        /// </summary>
        private static void NetworkChange_NetworkAddressChanged(Object sender, EventArgs e)
        {
            var canPing = false;
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                Console.WriteLine("   {0} is {1}", ni.Name, ni.OperationalStatus);
                if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.OperationalStatus == OperationalStatus.Up)
                {
                    canPing = true;
                    break;
                }
            }

            if (canPing)
            {
                Ping pingSender = new System.Net.NetworkInformation.Ping();
                try
                {
                    PingReply reply = pingSender.Send("www.google.com");
                    if (reply.Status == IPStatus.BadDestination)
                    {
                        SetIsConnectedToFalse();
                    }
                }
                catch (Exception)
                {
                    SetIsConnectedToFalse();
                }
            }
            else
            {
                SetIsConnectedToFalse();
            }
        }

        private static void SetIsConnectedToFalse()
        {
            // Marshals to the application dispatcher so the setter and IsConnectedChanged run on
            // the UI thread; BeginInvoke re-enters this method there, where CheckAccess then
            // passes.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ConnectionHelper.IsConnected = false;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() => SetIsConnectedToFalse()));
            }
        }

        public static event EventHandler IsConnectedChanged;

        public static Boolean IsConnected
        {
            get
            {
                return isConnected;
            }

            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    if (IsConnectedChanged != null)
                    {
                        // The sender passed is the new bool value boxed, not this class.
                        IsConnectedChanged(isConnected, EventArgs.Empty);
                    }
                }
            }
        }

        private static Boolean CheckIsConnected()
        {
            // Starts true, so only an explicit false from the native call or a failed fallback
            // connect reports offline. If the native call throws, a TCP connection to port 80 of a
            // fixed host decides instead.
            Boolean isConnected = true;
            try
            {
                int Desc;
                isConnected = InternetGetConnectedState(out Desc, 0);
            }
            catch (Exception ex)
            {
                TORVALIX.Diagnostics.LogHelper.WriteToLog(ex);
                try
                {
                    TcpClient tcp1 = new TcpClient("www.google.com", 80);
                    tcp1.Close();
                    isConnected = true;
                }
                catch (Exception tcpEx)
                {
                    TORVALIX.Diagnostics.LogHelper.WriteToLog(tcpEx);                    
                    isConnected = false;
                }
            }
            return isConnected;
        }

        private static void NetworkChange_NetworkAvailabilityChanged(Object sender, NetworkAvailabilityEventArgs e)
        {
            // Off the UI thread it re-posts itself with the same sender and args, so the flag
            // always changes on the dispatcher thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                ConnectionHelper.IsConnected = e.IsAvailable;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, new NetworkAvailabilityChangedHandler(NetworkChange_NetworkAvailabilityChanged),
                    sender, e);
            }
        }

        public static HttpWebRequest CreateHttpWebRequest(string url)
        {
            try
            {
                // The as cast yields null without an alert for a URL whose scheme does not create
                // an HttpWebRequest; an exception from Create, such as for a malformed URL, shows
                // its message in a dialog and also returns null.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                return request;
            }
            catch (Exception ex)
            {
                MessageDialog.Alert(ex.Message);
                return null;
            }
        }
    }
}
