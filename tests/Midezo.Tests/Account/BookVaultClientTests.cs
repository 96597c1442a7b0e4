using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Midezo.Tests.Account
{
    /// <summary>
    /// BTLoginHelper signs in through BookVault.Login and LibraryModel lists books through
    /// GetUserBooks; the proxy must send the call and read the vault's answer.
    /// </summary>
    [Collection("BookVault")]
    public class BookVaultClientTests
    {
        private static string Serve(string body, out Task<string> request)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var http = new HttpListener();
            listener.Stop();
            http.Prefixes.Add("http://localhost:" + port + "/");
            http.Start();
            request = Task.Run(() =>
            {
                var context = http.GetContext();
                string sent = new StreamReader(context.Request.InputStream).ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + body + "</soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                http.Stop();
                return sent;
            });
            return "http://localhost:" + port + "/";
        }

        [Fact]
        public void LoginSendsCredentialsAndReadsToken()
        {
            Task<string> request;
            var url = Serve("<LoginResponse xmlns=\"http://tempuri.org/\"><LoginResult><ReturnCode>200</ReturnCode><Token>t-1</Token><Timeout>600</Timeout></LoginResult></LoginResponse>", out request);

            var result = new BookVault { Url = url }.Login("uuid-1", "hash", 12871);

            Assert.Equal(200, result.ReturnCode);
            Assert.Equal("t-1", result.Token);
            Assert.Equal(600, result.Timeout);
            Assert.Contains("<uuid>uuid-1</uuid>", request.Result);
        }

        [Fact]
        public void GetUserBooksReadsOwnershipList()
        {
            Task<string> request;
            var url = Serve("<GetUserBooksResponse xmlns=\"http://tempuri.org/\"><GetUserBooksResult><ReturnCode>300</ReturnCode><Contents>"
                + "<BookOwnershipInfoEx><ISBN>9780000000001</ISBN><TransactionType>LND</TransactionType><ExpirationDate>2030-01-02T00:00:00</ExpirationDate><RecordStatusId>1</RecordStatusId></BookOwnershipInfoEx>"
                + "</Contents></GetUserBooksResult></GetUserBooksResponse>", out request);

            var result = new BookVault { Url = url }.GetUserBooks("t-1");

            Assert.Equal(300, result.ReturnCode);
            var book = Assert.Single(result.Contents);
            Assert.Equal("9780000000001", book.ISBN);
            Assert.Equal("LND", book.TransactionType);
            Assert.Equal(2030, book.ExpirationDate.Value.Year);
            Assert.Equal(1, book.RecordStatusId);
        }
    }
}
