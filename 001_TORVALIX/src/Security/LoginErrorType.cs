namespace TORVALIX.Security
{
    /// <summary>
    /// Cause of a LoginException.
    /// </summary>
    public enum LoginErrorType
    {
        /// <summary>Any failure.</summary>
        Default,
        /// <summary>The library refused the card number or PIN.</summary>
        BV_InvalidCredentials
    }
}
