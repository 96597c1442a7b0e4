/*
 * Holds license text with its RSA signature, checks the signature with a public key, and reads
 * key=value lines from the text.
 */
using System;

namespace TORVALIX.Security.Cryptography
{
	public class License
	{
		private string signature;  
		public string  content;      

		public License(string signature, string content)
		{
			this.signature = signature;
			this.content = content;
		}

		/// <summary>
		/// Any exception from parsing the key or signature gives false instead of propagating.
		/// </summary>
		public bool VerifySignature()
		{
			bool result;
			try
			{
                result = Encryption.AsymVerify(this.content, this.signature, LicenseVariables.publicKey);
			}
			catch (Exception)
			{
                return false;
			}

			return result;
		}
  
		/// <summary>
		/// Returns the part after '=' on the first line that starts with name, ignoring case. For
		/// example, "key=42" gives "42" for "KEY", and a line without '=' is returned whole.
		/// </summary>
		public string GetValue(string name)
		{
			string[] lines = this.content.Split('\n');
			foreach (string line in lines)
			{
				if (line.ToLower().StartsWith(name.ToLower()))
				{
					int i = line.IndexOf('=') + 1;
					return (i >= line.Length) ? string.Empty : line.Substring(i);
				}
			}
			return string.Empty;
		}
         
		public string GetSignature()
		{
			return this.signature;
		}
	}
}
