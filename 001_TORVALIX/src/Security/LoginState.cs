namespace TORVALIX.Security
{
    /// <summary>
    /// Book vault sign-in state of LoginHelper.
    /// </summary>
    public enum LoginState
    {
        /// <summary>Not signed in.</summary>
        LoggedOut,
        /// <summary>Signing in.</summary>
        LoggingIn,
        /// <summary>Signed in; LoginHelper.Token is valid.</summary>
        LoggedIn
    }
}
