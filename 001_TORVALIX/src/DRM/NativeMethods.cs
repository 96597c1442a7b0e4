/*
 * Wraps the ClientCore native library through P/Invoke for license work: startup,
 * individualization, license acquisition, binding a license and decrypting a byte array. Byte
 * arrays are passed as the address of their first element plus their length. Most wrappers turn a
 * failure HRESULT into a PlayReadyException. IsLicenseAvailable maps the result to a bool, and
 * SetOOP, ExternalStartup and ExternalShutdown return the raw code. FindAndBindLicense yields a
 * PRSafeHandle that DecryptStream takes, and the runtime closes that handle through PRCloseHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml.Linq;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace TORVALIX.DRM
{
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal class PRSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Private and parameterless so the marshaller can create the instance for the out
        /// parameter of ExternalFindAndBindLicense; true means the instance owns the handle and
        /// releases it.
        /// </summary>
        private PRSafeHandle()
            : base(true)
        {
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            return NativeMethods.PRCloseHandle(handle);
        }
    }


    /// <summary>
    /// Skips the runtime's unmanaged-code permission stack walk on every call into these imports.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {

        // MarshalAs(UnmanagedType.Error)
        // UnmanagedType.Error  The 32-bit unsigned integer as an HRESULT error code.
        // http://msdn.microsoft.com/en-us/library/system.runtime.interopservices.unmanagedtype.aspx

        [DllImport("ClientCore", EntryPoint = "ExternalSetOOP")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalSetOOP(Boolean runOOP);

        [DllImport("ClientCore", EntryPoint = "ExternalStartup", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern uint ExternalStartup();

        [DllImport("ClientCore", EntryPoint = "ExternalShutdown", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        internal static extern uint ExternalShutdown();

        [DllImport("ClientCore", EntryPoint = "ExternalPRCloseHandle")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalPRCloseHandle(IntPtr handle);
        
        [DllImport("ClientCore", EntryPoint = "ExternalAcquireDrmLicense", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalAcquireDrmLicense(
            IntPtr pHeader, 
            int headerSize, 
            IntPtr customData,
            IntPtr urlOverride,
            ref IntPtr customDataResponse);

        [DllImport("ClientCore", EntryPoint = "ExternalTestIndividualization", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalTestIndividualization(ref IntPtr pIsIndividualized);

        [DllImport("ClientCore", EntryPoint = "ExternalIndividualizePC", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalIndividualizePC(Boolean reIndividualize);

        [DllImport("ClientCore", EntryPoint = "ExternalFindAndBindLicense", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalFindAndBindLicense(
            IntPtr pHeader,
            int headerSize,
            IntPtr pCertificate, 
            int certSize,
            out PRSafeHandle handle);

        [DllImport("ClientCore", EntryPoint = "ExternalDecryptStream", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalDecryptStream(
            IntPtr pSrc, 
            int size, 
            PRSafeHandle handle);

        [DllImport("ClientCore", EntryPoint = "ExternalIsLicenseAvailable", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern uint ExternalIsLicenseAvailable(IntPtr pHeader, int headerSize);

        /// <summary>
        /// Passes the HRESULT through unchanged; the caller has to check it.
        /// </summary>
        internal static uint SetOOP(Boolean runOOP)
        {
            return ExternalSetOOP(runOOP);
        }

        static internal bool PRCloseHandle(IntPtr handle)
        {
            uint hr = ExternalPRCloseHandle(handle);
            return hr >= 0;
        }

        /// <summary>
        /// Nothing is returned on success, and any response text from the native side is discarded.
        /// </summary>
        static internal void AcquireDrmLicense(byte[] header, string customdata, string urlOverride)
        {
            string customDataResponse = null;
            IntPtr pCustomDataResponse = IntPtr.Zero;
            uint hr = ExternalAcquireDrmLicense(
                Marshal.UnsafeAddrOfPinnedArrayElement(header, 0),
                header.Length,
                Marshal.StringToBSTR(customdata),
                Marshal.StringToBSTR(urlOverride),
                ref pCustomDataResponse);

			if (hr == 0x8004B0BEU)
			{ // LICSTORE_E_STORE_BUSY: Error will be reported to the user during playback, attempt a second acquisition for robustness
				hr = ExternalAcquireDrmLicense(
					Marshal.UnsafeAddrOfPinnedArrayElement(header, 0),
					header.Length,
					Marshal.StringToBSTR(customdata),
					Marshal.StringToBSTR(urlOverride),
					ref pCustomDataResponse);
			}

            // Read and freed before the failure check, because the error path below parses this
            // text for the service's Message and Code.
            if (pCustomDataResponse != IntPtr.Zero)
            {
                customDataResponse = Marshal.PtrToStringBSTR(pCustomDataResponse);
                Marshal.FreeBSTR(pCustomDataResponse);
            }

            // Example: 0x8004B0BE is above 0x80000000, so a store-busy result that persists after
            // the retry reaches this branch.
            if (hr >= 0x80000000)
            {
                string message = "Error acquiring license";
                string errorCode = null;
                // With a null response, Parse throws and both defaults stay. If Message is found
                // but Code is missing, message is already set when FirstOrDefault yields null and
                // .Value throws, so the exception carries the service message but no error code.
                try
                {
                    XDocument doc = XDocument.Parse(customDataResponse);
                    message = doc.Descendants("Message").FirstOrDefault().Value;
                    errorCode = doc.Descendants("Code")
                            .FirstOrDefault().Value;
                }
                catch (Exception)
                {
                }
                if (errorCode != null)
                {
                    throw new PlayReadyException(hr, message, errorCode);
                }
                else
                {
                    throw new PlayReadyException(hr, message);
                }
            }
        }

        static internal bool IsIndividualized()
        {
            IntPtr pIsIndividualized = IntPtr.Zero;
            uint hr = ExternalTestIndividualization(ref pIsIndividualized);
            if (hr >= 0x08000000)
            {
                throw new PlayReadyException(hr, "Error testing individualization");
            }

            // Reports true when the native call wrote any nonzero value into pIsIndividualized.
            return pIsIndividualized != IntPtr.Zero;
        }

        static internal void IndividualizePC(Boolean reIndividualize)
        {
            uint hr = ExternalIndividualizePC(reIndividualize);
            if (hr >= 0x80000000)
            {
                throw new PlayReadyException(hr, "Error individualizing PC");
            }
        }

        static internal PRSafeHandle FindAndBindLicense(byte[] header, byte[] certificate)
        {
            PRSafeHandle handle = null;

            // On success the marshaller fills handle with a new PRSafeHandle owning the native
            // license handle; the caller is responsible for disposing it.
            uint hr = ExternalFindAndBindLicense(
                Marshal.UnsafeAddrOfPinnedArrayElement(header, 0),
                header.Length,
                Marshal.UnsafeAddrOfPinnedArrayElement(certificate, 0),
                certificate.Length,
                out handle);

            if (hr >= 0x80000000)
            {
                throw new PlayReadyException(hr, "Error Binding to a license");
            }
            return handle;
        }

        /// <summary>
        /// The native call receives only the array's address, length and license handle, with no
        /// separate output buffer.
        /// </summary>
        static internal void DecryptStream(PRSafeHandle handle, byte[] stream)
        {
            uint hr = ExternalDecryptStream(
                Marshal.UnsafeAddrOfPinnedArrayElement(stream, 0),
                stream.Length,
                handle);
            if (hr >= 0x80000000)
            {
                throw new PlayReadyException(hr, "Error Decrypting stream");
            }
        }

        static internal bool IsLicenseAvailable(byte[] header)
        {
            uint hr = ExternalIsLicenseAvailable(
                Marshal.UnsafeAddrOfPinnedArrayElement(header, 0),
                header.Length);
            // Any success code, not only zero, counts as available, and a failure returns false
            // instead of throwing.
            return hr < 0x80000000;
        }
    }
}
