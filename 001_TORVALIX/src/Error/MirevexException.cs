/*
 * Defines an exception carrying a message, optionally wrapping the exception that caused it.
 */
namespace TORVALIX.Error
{
    public class MirevexException : System.Exception
    {
        public MirevexException(string message) : base(message) { }
        /// <summary>
        /// The wrapped exception is kept as InnerException.
        /// </summary>
        public MirevexException(string message, System.Exception ex) : base(message, ex) { }
    }
}
