using System;
using System.Linq;
using StandIns.Servers;
using TORVALIX.Security;
using Xunit;

namespace Midezo.Tests.Account
{
    /// <summary>
    /// The sign-in chain of BTLoginHelper.LoginBV and the library choice of the start screen,
    /// against the stand-in vendor API and book vault.
    /// </summary>
    [Collection("BookVault")]
    public class SignInTests
    {
        private static StandInServer Start()
        {
            var server = new StandInServer();
            server.Data.Accounts["2100001"] = new StandInAccount { Username = "2100001", Password = "1234", LibraryId = "1001" };
            server.Start();
            return server;
        }

        [Fact]
        public void ChooseLibraryByCountryStateAndKeyword()
        {
            using (var s = Start())
            {
                var client = new MidezoVendorClient(s.BaseUrl);

                Assert.Contains(client.GetLibraryCountries(), c => c.Code == "US" && c.Display == "United States");
                Assert.Equal(new[] { "ME", "TX" }, client.GetLibraryStates("US").Select(i => i.Code));
                Assert.Equal(new[] { "1001", "1002" }, client.GetLibraryList("US", "ME").Select(l => l.Id));
                Assert.Equal("1002", client.GetLibraryList(null, null, "lakeside").Single().Id);
                Assert.Empty(client.GetLibraryList("US", "ME", "nowhere"));

                var info = client.GetLibraryInfo("1001", client.AuthenticateVendor("1001"));
                Assert.True(info.PinRequired);
                Assert.Equal("Harbour Public Library", info.Name);
            }
        }

        [Fact]
        public void SignInGivesVaultToken()
        {
            using (var s = Start())
            {
                var client = new MidezoVendorClient(s.BaseUrl);
                string uuid = client.AuthenticatePatron("2100001", "1234", "1001", client.AuthenticateVendor("1001"));

                var result = new BookVault { Url = s.BaseUrl }.Login(uuid, "hash", 12871);

                Assert.Equal(200, result.ReturnCode);
                Assert.False(string.IsNullOrEmpty(result.Token));
                Assert.Equal(300, new BookVault { Url = s.BaseUrl }.GetUserBooks(result.Token).ReturnCode);
            }
        }

        [Fact]
        public void WrongPinIsRefused()
        {
            using (var s = Start())
            {
                var client = new MidezoVendorClient(s.BaseUrl);
                string token = client.AuthenticateVendor("1001");

                Assert.Throws<UnauthorizedAccessException>(() => client.AuthenticatePatron("2100001", "9999", "1001", token));
                Assert.Throws<UnauthorizedAccessException>(() => client.AuthenticatePatron("2100001", "1234", "1001", "not-a-token"));
            }
        }

        [Fact]
        public void VaultRefusesUnknownIdAndServerErrorsThrow()
        {
            using (var s = Start())
            {
                Assert.Equal(203, new BookVault { Url = s.BaseUrl }.Login("no-such-id", "hash", 12871).ReturnCode);
                Assert.ThrowsAny<Exception>(() => new MidezoVendorClient(s.BaseUrl).AuthenticateVendor("9999"));
            }
        }
    }
}
