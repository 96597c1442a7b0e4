using TORVALIX.Security;
using Xunit;

namespace Midezo.Tests.Account
{
    /// <summary>
    /// AuthenticationModel.LoginBT sets Success after a store sign-in, and LoginHelper.IsBTLoggedIn
    /// tests LoggedIn: they must be one state, or the store never sees the user signed in.
    /// </summary>
    public class LoginStateTests
    {
        [Fact]
        public void StoreSignInSuccessIsLoggedIn()
        {
            Assert.Equal(BTLoginState.LoggedIn, BTLoginState.Success);
            Assert.NotEqual(BTLoginState.None, BTLoginState.Success);
        }
    }
}
