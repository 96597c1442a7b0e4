namespace TORVALIX.Security
{
    /// <summary>
    /// State of the credentials a sign-in ended with.
    /// </summary>
    public enum LoginStates
    {
        /// <summary>The credentials were accepted for the attempt.</summary>
        Valid
    }
}
