using System;

namespace TORVALIX.Store.Services
{
    /// <summary>
    ///     Exception thrown when an error occurs interacting with Store Books objects.
    /// </summary>
    public class StoreBookParsingException : Exception
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="StoreBookParsingException" /> class.
        /// </summary>
        public StoreBookParsingException()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="StoreBookParsingException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public StoreBookParsingException(string message)
            : base(message)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="StoreBookParsingException" /> class with a specified error message and
        ///     a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        ///     The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner
        ///     exception
        ///     is specified.
        /// </param>
        public StoreBookParsingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
