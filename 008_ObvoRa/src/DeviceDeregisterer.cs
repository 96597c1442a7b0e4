using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace ObvoRa {
    public class DeviceDeregisterer {
        private string defaultDeregisterEndpoint;

        public delegate void OnDeregistrationComplete();

        private LicenseStore LicenseStore {
            get;
            set;
        }

        public DeviceDeregisterer(string drmHost) {
            this.defaultDeregisterEndpoint = drmHost + "/DeregistrationHandler.ashx";
            this.LicenseStore = ObvoRa.LicenseStore.Instance;
        }

        public void DeregisterDeviceSOLMELIAAsync(string userToken, OnDeregistrationComplete onComplete) {
            int status = -1;

            // thread for background worker
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;

            // thread to block until register service returns status
            worker.DoWork += (param0, param1) => {
                status = DeregisterDeviceSOLMELIA(userToken);
            };

            // after registration thread returns, throw events if completed
            worker.RunWorkerCompleted += (param0, param1) => {
                if (status == 0) {
                    onComplete();
                }
            };
            // start the thread
            worker.RunWorkerAsync();
        }

        public int DeregisterDeviceSOLMELIA(string userToken) {
            try {
                string uri = this.defaultDeregisterEndpoint;

                string hw = LicenseStore.GetHardwareHash();

                var dict = new {
                    HardwareHash = hw,
                    UserToken = userToken,
                    Timestamp = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)
                };

                string jsonRegistrationPayload = JsonConvert.SerializeObject(dict);

                var jws = JwsMessage.Create(jsonRegistrationPayload, new Func<byte[], byte[]>((data) => {
                    return LicenseStore.SignDataWithAppKey(data);
                }));

                WebRequest webReq = WebRequest.Create(uri);

                webReq.Method = "POST";
                webReq.ContentType = "application/jws";

                Stream requestStream = webReq.GetRequestStream();
                byte[] buffer = jws.Serialize().ConvertToByteArray();
                requestStream.Write(buffer, 0, buffer.Length);
                requestStream.Close();

                WebResponse webResp = webReq.GetResponse();

                var reader = new StreamReader(webResp.GetResponseStream()).ReadToEnd();
                webResp.Close();

                var jResponse = JObject.Parse(reader);

                var statusCode = (int)jResponse["StatusCode"];
                var statusMsg = (string)jResponse["StatusMessage"];

                if (statusCode != 0) {
                    throw new SolmeliaException(statusMsg);
                }

                return statusCode;
            }
            catch (Exception ex) when (!(ex is SolmeliaException)) {
                throw new SolmeliaException("Error deregistering device.  " + ex.Message, ex);
            }
        }
    }
}
