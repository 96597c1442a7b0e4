namespace TORVALIX.Error
{
    /// <summary>
    /// Raised when a book requires features this application does not support. The message lists
    /// the missing features.
    /// </summary>
    public class MirevexFeatureException : MirevexException
    {
        public MirevexFeatureException(string message) : base(message) { }
    }
}
