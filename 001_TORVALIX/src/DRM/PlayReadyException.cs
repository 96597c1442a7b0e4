/*
 * Carries the unsigned HRESULT from native license calls, plus an optional service-specific error
 * code, and turns known combinations into localized user messages. NativeMethods raises it with a
 * message and, when the service response includes one, an error code. GetFriendlyMessage first
 * switches on the HRESULT. For one HRESULT it switches again on the service code. It falls back to
 * a hex text when nothing matches.
 */
using System;
using TORVALIX.Globalization;

namespace TORVALIX.DRM
{
    public class PlayReadyException : Exception
    {
        /// <summary>
        /// Declared as uint and kept apart from Exception's own HResult, which none of these
        /// constructors set.
        /// </summary>
        public uint HResult { get; private set; }
        public string ServiceSpecificErrorCode { get; private set; }

        /// <summary>
        /// Leaves the message at Exception's default text and ServiceSpecificErrorCode null.
        /// </summary>
        public PlayReadyException(uint hResult)
        {
            this.HResult = hResult;
        }

        public PlayReadyException(uint hResult, string message)
            : base(message)
        {
            this.HResult = hResult;
        }

        public PlayReadyException(uint hResult, string message, string errorCode)
            : base(message)
        {
            this.HResult = hResult;
            this.ServiceSpecificErrorCode = errorCode;
        }

        /// <summary>
        /// Omits the stack trace and prints HResult in decimal, unlike the hexadecimal used by
        /// GetFriendlyMessage.
        /// </summary>
        public override string ToString()
        {
            return this.Message + " HResult: " + this.HResult;
        }

        public string GetFriendlyMessage()
        {
            // Fallback for unlisted codes. For example, 0x8004C604 with service code "1099"
            // matches no inner case and returns "PlayReady Error: 8004C604".
            string message = "PlayReady Error: " + this.HResult.ToString("X");

            switch (this.HResult)
            {
                case 0x8004B83D:
                    message = LocalizationHelper.GetLocalizedStringResource("playready_error_1007");
                    break;
                case 0x80041108:
                    message = LocalizationHelper.GetLocalizedStringResource("playready_error_1008");
                    break;
                case 0x8004C009:
                    message = LocalizationHelper.GetLocalizedStringResource("playready_error_1009");
                    break;
                // A null ServiceSpecificErrorCode matches none of the inner cases, so the fallback
                // text is kept.
                case 0x8004C604:
                    switch (ServiceSpecificErrorCode)
                    {
                        case "1001":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1001");
                            break;
                        case "1002":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1002");
                            break;
                        case "1003":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1003");
                            break;
                        case "1004":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1004");
                            break;
                        case "1005":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1005");
                            break;
                        case "1011":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1011");
                            break;
                        case "1012":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1012");
                            break;
                        case "1101":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1101");
                            break;
                        case "1102":
                            message = LocalizationHelper.GetLocalizedStringResource("playready_error_1102");
                            break;
                    }
                    break;
                case 0x8004C608:
                    message = LocalizationHelper.GetLocalizedStringResource("playready_error_1006");
                    break;
            }

            return message;
        }
    }
}
