// Stand-in: the sign-in actions of the BookVault SOAP service (namespace http://tempuri.org/):
// Login and ForgetPin. The vault's other actions are answered by the library's service.
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Signs book vault ids (from the vendor API's patron authentication) in and sends
    /// forgotten PINs.
    /// </summary>
    public class BookVaultAccountService : IStandInService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://tempuri.org/";
        private const string Action = "http://tempuri.org/";

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            if (context.Request.HttpMethod != "POST" || (action != Action + "Login" && action != Action + "ForgetPin"))
            {
                return false;
            }
            var call = XDocument.Parse(StandInServer.ReadBody(context)).Descendants(Soap + "Body").Elements().First();
            XElement result;
            lock (data)
            {
                result = call.Name.LocalName == "Login" ? Login(call, data) : ForgetPin(call, data);
            }
            var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Ns + (call.Name.LocalName + "Response"), result)));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
            return true;
        }

        private static string Value(XElement call, string name)
        {
            var element = call.Element(Ns + name);
            return element == null ? null : element.Value;
        }

        private static XElement Login(XElement call, StandInData data)
        {
            string user;
            string uuid = Value(call, "uuid") ?? "";
            if (!data.BookVaultIds.TryGetValue(uuid, out user) || string.IsNullOrEmpty(Value(call, "password")))
            {
                return new XElement(Ns + "LoginResult", new XElement(Ns + "ReturnCode", 203), new XElement(Ns + "Message", "Unknown user"));
            }
            return new XElement(Ns + "LoginResult", new XElement(Ns + "ReturnCode", 200),
                new XElement(Ns + "Token", data.CreateSession(user)), new XElement(Ns + "Timeout", 3600));
        }

        private static XElement ForgetPin(XElement call, StandInData data)
        {
            string user = Value(call, "userName");
            if (string.IsNullOrEmpty(user) || !data.Accounts.ContainsKey(user))
            {
                return new XElement(Ns + "ForgetPinResult", new XElement(Ns + "ReturnCode", 203), new XElement(Ns + "Message", "Unknown user"));
            }
            data.PinsSent.Add(user);
            return new XElement(Ns + "ForgetPinResult", new XElement(Ns + "ReturnCode", 200));
        }
    }
}
