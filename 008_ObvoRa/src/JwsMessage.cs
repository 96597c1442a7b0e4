using System;
using System.Security.Cryptography;

namespace ObvoRa
{
    public class JwsMessage
    {
        public string Message
        {
            get;
            set;
        }

        public string Header
        {
            get;
            set;
        }

        public byte[] Signature
        {
            get;
            set;
        }

        public bool ValidateSignature(Func<byte[], byte[], bool> verificationFunc)
        {
            var payload = TransportExtensions.ConvertToByteArray(
                TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(Header)) + "." +
                TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(Message)));

            return verificationFunc(payload, Signature);
        }

        public byte[] GetPayload()
        {
            var payload = TransportExtensions.ConvertToByteArray(
                TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(Header)) + "." +
                TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(Message)));
            return payload;
        }

        private JwsMessage()
        {
        }

        public static bool TryParse(string input, out JwsMessage jwsMessage)
        {
            var parts = input.Split('.');

            if (parts.Length != 3)
            {
                jwsMessage = null;
                return false;
            }

            JwsMessage jws = new JwsMessage();

            try
            {
                jws.Header = TransportExtensions.DecodeBase64(parts[0]).ConvertToString();
                jws.Message = TransportExtensions.DecodeBase64(parts[1]).ConvertToString();
                jws.Signature = TransportExtensions.DecodeBase64(parts[2]);
            }
            catch
            {
                jwsMessage = null;
                return false;
            }

            jwsMessage = jws;
            return true;

        }

        public static JwsMessage Create(string message, Func<byte[], byte[]> signFunc)
        {
            var headerJson = "{\"typ\":\"JWT\", \"alg\":\"RS256\"}";

            return Create(headerJson, message, signFunc);
        }

        public static JwsMessage Create(string headerJson, string message, Func<byte[], byte[]> signFunc)
        {
            var encMessage = TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(message));
            var encHeader = TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(headerJson));
            var payload = TransportExtensions.ConvertToByteArray(encHeader + "." + encMessage);

            var signature = signFunc(payload);

            return new JwsMessage { Header = headerJson, Message = message, Signature = signature };
        }

        public string Serialize()
        {

            var encMsg = TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(Message));
            var encHeader = TransportExtensions.EncodeBase64(TransportExtensions.ConvertToByteArray(Header));
            var encSignature = TransportExtensions.EncodeBase64(Signature);

            return encHeader + "." + encMsg + "." + encSignature;
        }
    }
}
