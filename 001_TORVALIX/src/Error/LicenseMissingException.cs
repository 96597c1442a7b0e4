namespace TORVALIX.Error
{
    /// <summary>
    /// Raised when an encrypted book is opened and no licence for it is stored.
    /// </summary>
    public class LicenseMissingException : MirevexException
    {
        public LicenseMissingException(string message) : base(message) { }
    }
}
