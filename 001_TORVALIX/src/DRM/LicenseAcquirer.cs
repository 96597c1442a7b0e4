/*
 * Wraps a DRM header and drives license acquisition through NativeMethods calls.
 * AcquireLicenseAsync runs the whole sequence on a BackgroundWorker: it individualizes the device
 * if needed, checks the local store through ClientHasLicense, and calls AcquireLicense only when
 * no license is found, then checks again. Each stage is reported through ProgressChanged, which is
 * posted to the WPF application's dispatcher, so handlers run on the UI thread and a running
 * Application is required. Errors are not thrown to the caller; they arrive as the Error of a
 * Completed event.
 */
namespace TORVALIX.DRM
{
    #region Using Directives

    #region .NET

    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Windows;
    using TORVALIX.Diagnostics;

    #endregion

    #region MOD I

    #endregion

    #endregion

    /// <summary>
    /// Provides DRM license acquisition functionality.
    /// </summary>
    public class LicenseAcquirer
    {
        /// <summary>
        /// Its RawBytes are passed to every native license call; the constructor stores it
        /// unchecked, so a null header only fails on first use, for example when ClientHasLicense
        /// reads RawBytes.
        /// </summary>
        DrmHeader header;
        static string currentDomainLoginToken;

        public event EventHandler<LicenseAcquisitionProgressEventArgs> ProgressChanged;

        #region Constructor / Destructor

        /// <summary>
        /// SetOOP receives whether a debugger is attached at construction time; IndividualizeDevice
        /// makes the same call again inside its lock before individualizing.
        /// </summary>
        public LicenseAcquirer(DrmHeader header)
        {
            // Do NOT remove this line
            NativeMethods.SetOOP(Debugger.IsAttached);

            this.header = header;
        }

        ~LicenseAcquirer()
        {
        }

        #endregion

        /// <summary>
        /// Queried from native code on every read and never cached, which lets AcquireLicenseAsync
        /// read it once before acquiring and once after to see the result.
        /// </summary>
        public bool ClientHasLicense
        {
            get
            {
                return NativeMethods.IsLicenseAvailable(header.RawBytes);
            }
        }

        /// <summary>
        /// Returns at once; each call creates its own worker, so overlapping calls run concurrently
        /// and raise interleaved progress events.
        /// </summary>
        public void AcquireLicenseAsync(string loginToken, string isbn13, string urlOverride)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate
                                 {
                                     try
                                     {
                                         OnProgressChanged(LicenseAcquisitionState.Individualizing, null);
                                         // Individualization is forced with reIndividualize set to
                                         // true, but only when IsIndividualized reports false.
                                         if (!IsIndividualized())
                                         {
                                             IndividualizeDevice(true);
                                         }

                                         OnProgressChanged(
                                             LicenseAcquisitionState.CheckingLocalStore, null);
                                         if (ClientHasLicense)
                                         {
                                             OnProgressChanged(
                                                 LicenseAcquisitionState.Completed, null);
                                         }
                                         else
                                         {
                                             OnProgressChanged(
                                                 LicenseAcquisitionState.Acquiring, null);

                                             AcquireLicense(loginToken, isbn13, urlOverride);

                                             // AcquireLicense returns nothing, so this second
                                             // check is the only sign that acquisition worked; a
                                             // response that leaves no usable license is reported
                                             // as Completed with an exception.
                                             if (ClientHasLicense)
                                             {
                                                 OnProgressChanged(
                                                     LicenseAcquisitionState.Completed, null);
                                             }
                                             else
                                             {
                                                 OnProgressChanged(LicenseAcquisitionState.Completed,
                                                     new Exception(
                                                         "Invalid license acquired.  Likely due to invalid IBX."));
                                             }
                                         }
                                     }
                                     catch (Exception ex)
                                     {
                                         // Every path ends in Completed, so subscribers must look
                                         // at Error rather than State to tell success from
                                         // failure.
                                         OnProgressChanged(
                                             LicenseAcquisitionState.Completed, ex);
                                     }
                                 };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Acquires a DRM license from the TORVALIX server
        /// </summary>
        /// <param name="loginToken">
        /// The TSA-provided cryptic string.  May be null for those
        /// partners who do not have an authorization mechanism.
        /// </param>
        /// <param name="isbn13">ISBN13 code for the content to be licensed</param>
        /// <param name="urlOverride">String containing a url override for development.  May be null for production.</param>
        public void AcquireLicense(string loginToken, string isbn13, string urlOverride)
        {
            // Values are inserted as they are, without XML escaping; a null loginToken
            // concatenates as empty text and gives an empty AuthToken element.
            string customData =
                "<CustomData>" + "<AuthToken>" + loginToken + "</AuthToken>" +
                    "<ContentIdentifier>" + isbn13 + "</ContentIdentifier>" +
                    "<ContentIdentifierType>ISBN13</ContentIdentifierType>" + "</CustomData>";

            NativeMethods.AcquireDrmLicense(header.RawBytes, customData, urlOverride);
        }

        public static bool IsIndividualized()
        {
            return NativeMethods.IsIndividualized();
        }

        public static void IndividualizeDevice(bool reIndividualize)
        {
            // Locking on the type object serializes individualization across all instances and
            // workers in the process.
            lock (typeof(LicenseAcquirer))
            {
                NativeMethods.SetOOP(Debugger.IsAttached);
                NativeMethods.IndividualizePC(reIndividualize);
            }
        }

        private void OnProgressChanged(LicenseAcquisitionState state, Exception error)
        {
            OnProgressChanged(new LicenseAcquisitionProgressEventArgs() { State = state, Error = error });
        }

        /// <summary>
        /// BeginInvoke queues the handler call without waiting, so the worker never blocks on
        /// subscribers and events are delivered in the order raised; Application.Current must be
        /// non-null.
        /// </summary>
        protected void OnProgressChanged(LicenseAcquisitionProgressEventArgs args)
        {
            if (ProgressChanged != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ProgressChanged(this, args)));
            }
        }

        #region MOD I

        /// <summary>
        /// Determines whether the specified login token may leave its domain.
        /// </summary>
        /// <param name="loginToken">The login token.</param>
        /// <returns>True if the domain can be left.</returns>
        public static bool CanLeaveDomain(string loginToken)
        {
            return false;
        }

        /// <summary>
        /// Leaves the domain.
        /// </summary>
        /// <param name="loginToken">The login token.</param>
        public static void LeaveDomain(string loginToken)
        {
            
        }

        #endregion
    }
}
