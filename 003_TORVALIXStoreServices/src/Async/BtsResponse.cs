using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Cache;
using System.Text;
using System.Xml.Linq;
using TORVALIX.Store.Services.CatalogBrowse;

namespace TORVALIX.Store.Services.Async
{
	public class BtsResponse
	{
		/// <summary>
		/// Static and shared by every response: it is set on the first reply that gets past the
		/// early returns and is never recomputed afterwards.
		/// </summary>
		public static bool? IsBtsLocalized { get; protected set; }

		public XDocument Document { get; private set; }

		/// <summary>
		/// Default empty response
		/// </summary>
		public BtsResponse() : this(null) { }

		public BtsCode Return = new BtsCode();
		public List<BtsCode> Errors = new List<BtsCode>(4);

		public BtsResponse(XDocument xDocument)
		{
			Document = xDocument;

			// A null document is read as a connection failure only when the device also reports no
			// connection; otherwise it falls through to the generic unexpected-error code.
			if (xDocument == null && !TORVALIX.Net.ConnectionHelper.IsConnected)
			{
				Return.Code = 9001;
				Return.Message = "error_no_internet".Lookup();
				return;
			}
			else if (xDocument == null || xDocument.Root.Element("Response") == null)
			{
				Return.Code = 9002;
				Return.Message = "store_unexpected_error".Lookup();
				return;
			}
			else if (xDocument != null && xDocument.Root.Element("Response") != null && xDocument.Root.Element("Response").Element("ReturnCode").Value == "86")
			{
				// Store unavailable error
				Return.Code = 9003;
				// For return code 86 the message comes from the store client rather than from the
				// reply, and Errors stays empty, so GetErrorList shows this message with
				// "(R9003)".
				Return.Message = DralaLixStoreAsync.GetLastErrorMsg();
				return;
			}

			if (xDocument != null)
			{
				// check if BTS supports the current reader's language
				if (!IsBtsLocalized.HasValue)
				{
					var state = xDocument.Root.Element("State");
					var btsLanguage = GetString(state, "ClientLanguage").ToLower();
					var readerLanguage = Configuration.UserSettings.Instance.UICulture.Substring(0, 2).ToLower();
					// Always false as written, so GetLocalizedMessage always tries the local
					// "BTError" strings first.
					IsBtsLocalized = false;
				}
			}

					XElement response = null;

			if (xDocument != null)
			{
			response = xDocument.Root.Element("Response");
			}
			// Return is read before Errors so that IgnoreThisErrorCode overrides can run against a
			// response whose return code is already set.
			ProcessReturn(response);
			ProcessErrors(response);
		}

		void ProcessReturn(XElement response)
		{
			Return.Code = GetCode(response, "ReturnCode");
			Return.Message = GetString(response, "ReturnMessage");
		}

		public virtual bool IsOk
		{
			// Code 1 counts as success; IsOkButHasComment picks it out from a clean 0.
			get { return Return.Code == 0 || Return.Code == 1; }
		}

		public virtual bool IsOkButHasComment
		{
			get
			{
				return Return.Code == 1;
			}
		}

		public virtual bool IsError
		{
			get { return !IsOk; }
		}

		public bool IsGatewayError
		{
			get
			{
				return Return.Code == 100;
			}
		}

		public bool IsNotSignedInError
		{
			get
			{
				// Only error 134 reported under gateway return code 100 means the user is not
				// signed in.
				return IsGatewayError && ErrorsInclude(134);
			}
		}

		public string ErrorMessage
		{
			get
			{
				return GetErrorList();
			}
		}

		public virtual string GetErrorList()
		{
			// With no individual errors the return code is shown instead, tagged "R" so it can be
			// told apart from "E" error codes.
			if (Errors.Count == 0)
				return GetLocalizedMessage(Return) + " (R" + Return.Code + ")\n";

			var sb = new StringBuilder(80 * Errors.Count);

			foreach (var code in Errors)
			{
				// FYI TORVALIX.MHL.LocStrings.Languages is not initialized at this stage so we need to localize the message from the errOr object 
				var msg = GetLocalizedMessage(code) + " (E" + code.Code + ")";
				sb.AppendLine(msg);
			}

			return sb.ToString();
		}

		public string GetLocalizedMessage(BtsCode btsCode)
		{
			// is the message already localized.?
			if (IsBtsLocalized.HasValue && IsBtsLocalized.Value)
			{
				return btsCode.Message;
			}

			// look into TORVALIX language file for the error message
			var strErr = ("BTError" + btsCode.Code.ToString().Replace("-", "")).Lookup();

			// if not found return standard BTS error
			if ((!string.IsNullOrEmpty(strErr) && (strErr != "BTError" + btsCode.Code.ToString().Replace("-", ""))))
			{
				return strErr;
			}
			else
			{
				return btsCode.Message;
			}
		}

		void ProcessErrors(XElement response)
		{
			// Descendants finds Error elements at any depth under Response, not just direct
			// children.
			var errors = response.Descendants("Error");
			foreach (var e in errors)
			{
				var error = new BtsCode
				{
					Code = GetCode(e, "ErrorCode"),
					Message = GetString(e, "ErrorText"),
					Error = e
				};

				// filter ignorable errors
				if (!IgnoreThisErrorCode(error.Code))
				{
					Errors.Add(error);
				}
			}
		}

		protected virtual bool IgnoreThisErrorCode(int code)
		{
			return false;
		}

		protected bool ErrorsInclude(int code)
		{
			return Errors.Find(error => error.Code == code) != null;
		}

		/// <summary>
		/// A missing or non-numeric element yields 0, which IsOk reads as success.
		/// </summary>
		static int GetCode(XElement parent, string name)
		{
			int code = 0;

			var e = parent.Element(name);
			if (e != null)
			{
				int.TryParse(e.Value, out code);
			}

			return code;
		}

		/// <summary>
		/// Missing elements and lookup failures both give "", so callers can chain ToLower safely.
		/// </summary>
		static string GetString(XElement parent, string name)
		{
			XElement element = null;

			try
			{
				element = parent.Element(name);

				if (element == null)
				{
					return "";
				}
			}
			catch
			{
				return "";
			}

			return element.Value;
		}
	}

	public class BtsBuyNowResponse : BtsResponse
	{
		public bool IsAlreadyPurchased { get; protected set; }
		public bool IsCreditCardError { get; protected set; }
		public int CreditCardErrorCount { get; protected set; }

		public BtsBuyNowResponse(XDocument xDoc)
			: base(xDoc)
		{
			foreach (var e in Errors)
			{
				// Errors in the card ranges 806-822 and 834-841 are counted, apart from 818 and
				// 819, which IgnoreThisErrorCode has already dropped.
				if (
					(e.Code >= 806 && e.Code <= 822) ||
					(e.Code >= 834 && e.Code <= 841)
				)
				{
					IsCreditCardError = true;
					CreditCardErrorCount++;
				}

				if (e.Code == 827)
				{
					IsAlreadyPurchased = true;
				}
			}
		}

		protected override bool IgnoreThisErrorCode(int code)
		{
			return (code == 818) || (code == 819);	// card name and address 2 are optional
		}
	}

	public class BtsGetPaymentInfoResponse : BtsResponse
	{
		public BtsGetPaymentInfoResponse(XDocument xDoc)
			: base(xDoc)
		{
		}

		public bool NoAccountOnFile()
		{
			// Both cases require return code 900; error 903 or 928 alone is not enough.
			var noCreditOnFile = (
				Return.Code == 900 && Errors.Any(error => error.Code == 903)
			);
			var noDefaultPayment = (
				Return.Code == 900 && Errors.Any(error => error.Code == 928)
			);
			return noCreditOnFile || noDefaultPayment;
		}

		/// <summary>
		/// Get Localized error message for no account on file
		/// </summary>
		/// <returns></returns>
		public string NoAccountOnFileMessage()
		{
			string errorMessage = TORVALIX.Globalization.LocalizationHelper.GetLocalizedStringResource("no_card_on_file");
			string confirmationMessage = TORVALIX.Globalization.LocalizationHelper.GetLocalizedStringResource("ask_if_update_account");
			return errorMessage + "\n\n" + confirmationMessage;

		}
	}

	public class BtsUpdatePaymentInfoResponse : BtsResponse
	{
		public bool IsCreditCardError { get; protected set; }
		public int CreditCardErrorCount { get; protected set; }

		public BtsUpdatePaymentInfoResponse(XDocument xDoc)
			: base(xDoc)
		{
			foreach (var e in Errors)
			{
				// Card-field error ranges for a payment update; 914 falls outside both ranges and
				// is not counted.
				if (
					(e.Code >= 904 && e.Code <= 913) ||
					(e.Code >= 915 && e.Code <= 925)
				)
				{
					IsCreditCardError = true;
					CreditCardErrorCount++;
				}
			}
		}
	}

	////////////////////////////////////////////////////////

	public class BtsCreateAccountResponse : BtsResponse
	{
		public bool IsNewAccount { get; protected set; }
		public bool IsAuthenticated { get; protected set; }
		public string UserNum { get; protected set; }
		public string UserName { get; protected set; }
		public string UserEmail { get; protected set; }

		public BtsCreateAccountResponse(XDocument xDoc)
			: base(xDoc)
		{
			try
			{
				// Any missing element along this path throws and is swallowed, leaving every
				// registration field at its default (null or false).
				var el = xDoc.Root.Element("Response").Element("OutputData").Element("Registration");

				UserNum = el.Element("UserNum").Value;
				UserName = el.Element("UserName").Value;
				UserEmail = el.Element("UserEmail").Value;
				// Only the exact uppercase "YES" counts as true.
				IsNewAccount = "YES" == el.Element("UserNewAccount").Value;
				IsAuthenticated = "YES" == el.Element("UserAuthenticated").Value;
			}
			catch
			{
			}
		}

		protected override bool IgnoreThisErrorCode(int code)
		{
			// Every code below 310 except 10 is dropped, so these codes never make IsError true on
			// their own.
			return (code < 310 && code != 10);	// password policy errors are ok
		}
	}

	////////////////////////////////////////////////////////
	public class BtsCode
	{
		public int Code;
		public string Message;
		public XElement Error;
	}

}
