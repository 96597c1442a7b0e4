/*
 * Requests a book license from the DRM server and saves it locally. It builds a JSON request with
 * the hardware hash, user token, ISBN, UTC time and device public key, wraps it in a JWS signed
 * with the app key, and POSTs it. The request body is written synchronously, but the response is
 * awaited on a BackgroundWorker. On success the parsed license is imported into the shared
 * LicenseStore singleton. Each reported outcome goes through ProgressChanged, raised on the WPF
 * dispatcher thread.
 */
using System;
using Newtonsoft.Json;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace ObvoRa
{
    public class LicenseAcquirer
    {
        /// <summary>
        /// Subscribers first see Acquiring, then Completed or Failed. Msg holds the failure text
        /// and is null for the other states.
        /// </summary>
        public event EventHandler<LicenseAcquirerProgressEventArgs> ProgressChanged;

        private LicenseStore LicenseStore { get; set; }
        private string defaultHost;

        public LicenseAcquirer(string drmHost) 
        {
            // Every request goes to this handler path appended to the host, so a host "h" becomes
            // "h/LicenseHandler.ashx".
            defaultHost = drmHost + "/LicenseHandler.ashx";
            LicenseStore = LicenseStore.Instance;
        }

        public void AcquireLicense(string isbn, string userToken)
        {
            try
            {
                OnProgressChanged(LicenseAcquirerState.Acquiring, null);

                // Create the request
                string host = defaultHost;
                string hwid = LicenseStore.GetHardwareHash();
                // ReqTime is formatted with the invariant culture, so the timestamp text does not
                // depend on the machine's locale.
                var reqrec = new
                {                
                    HardwareHash = hwid,
                    UserToken = userToken,
                    ISBN = isbn,
                    ReqTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture),
                    ReqDevicePubKey = LicenseStore.GetDevicePublicKey(),
                    Version = "1.0"
                };
                var reqstr = JsonConvert.SerializeObject(reqrec);
                // Create the JWS message containing the request
                var jws = JwsMessage.Create(reqstr, data => LicenseStore.SignDataWithAppKey(data));

                // Send the request
                WebRequest request = WebRequest.Create(host);
                request.Method = "POST";
                request.ContentType = "application/jws";
                // The body is written on the calling thread, so failures up to this point land in
                // the outer catch blocks rather than in the worker.
                var reqStream = request.GetRequestStream();
                byte[] jwsData = jws.Serialize().ConvertToByteArray();
                reqStream.Write(jwsData, 0, jwsData.Length);
                reqStream.Close();

                // Get the response
                WebResponse response = null;
                var worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += (param0, param1) =>
                {
                    // The response is captured by the closure and read only in RunWorkerCompleted,
                    // after Error has been checked.
                    response = request.GetResponse();
                };
                // Exceptions thrown by GetResponse on the worker thread arrive here in Error
                // instead of propagating to the caller.
                worker.RunWorkerCompleted += (param0, param1) =>
                {
                    if (param1.Error != null)
                    {
                        OnProgressChanged(LicenseAcquirerState.Failed, "Error acquiring license.  " + param1.Error.Message);
                        return;
                    }

                    try
                    {
                        var sr = new StreamReader(response.GetResponseStream());
                        string responseText = sr.ReadToEnd();
                        response.Close();

                        // Extract the License from the response
                        JObject deserializedRes = JObject.Parse(responseText);
                        int statusCode = (int)deserializedRes["StatusCode"];
                        string statusMsg = (string)deserializedRes["StatusMessage"];
                        // A nonzero StatusCode means the server refused the request: StatusMessage
                        // becomes the failure text and no license is imported.
                        if (statusCode != 0)
                        {
                            OnProgressChanged(LicenseAcquirerState.Failed, statusMsg);
                            return;
                        }

                        // Persist the license for future use
                        License license = License.Parse((string)deserializedRes["License"]);
                        LicenseStore.ImportLicense(license);

                        OnProgressChanged(LicenseAcquirerState.Completed, null);
                    }
                    catch (Exception ex)
                    {
                        OnProgressChanged(LicenseAcquirerState.Failed, "Error acquiring license.  " + ex.Message);
                    }
                };
                // Returns at once; the caller learns the result only through the ProgressChanged
                // event.
                worker.RunWorkerAsync();                
            }
            catch (SolmeliaException kex)
            {
                var msg = kex.Message;
                // A SolmeliaException whose message mentions ExpiredLicenseException is reported
                // as "License expired."; any other message is passed through unchanged.
                if (msg.Contains("ExpiredLicenseException"))
                {
                    OnProgressChanged(LicenseAcquirerState.Failed, "License expired.");
                }
                else
                {
                    OnProgressChanged(LicenseAcquirerState.Failed, msg);
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Error acquiring license.  " + ex.Message;
                OnProgressChanged(LicenseAcquirerState.Failed, errmsg);
            }
        }

        private void OnProgressChanged(LicenseAcquirerState state, string msg)
        {
            OnProgressChanged(new LicenseAcquirerProgressEventArgs
            {
                State = state,
                Msg = msg
            });
        }

        protected void OnProgressChanged(LicenseAcquirerProgressEventArgs args)
        {
            // Invoke the ProgressChanged event on the GUI thread.
            if (ProgressChanged != null)
            {
                // BeginInvoke queues the handler on the UI dispatcher so subscribers can touch WPF
                // controls, and returns without waiting. This depends on a running WPF
                // Application.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ProgressChanged(this, args);
                    }));
            }
        }
    }
}
