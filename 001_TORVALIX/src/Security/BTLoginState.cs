namespace TORVALIX.Security
{
    /// <summary>
    /// Store (BT) sign-in state of LoginHelper. A successful store sign-in sets
    /// <see cref="Success"/>, which IsBTLoggedIn tests as <see cref="LoggedIn"/>.
    /// </summary>
    public enum BTLoginState
    {
        /// <summary>Not signed in to the store.</summary>
        None,
        /// <summary>Store sign-in started.</summary>
        Started,
        /// <summary>Signed in to the store.</summary>
        LoggedIn,
        /// <summary>Same as <see cref="LoggedIn"/>.</summary>
        Success = LoggedIn
    }
}
