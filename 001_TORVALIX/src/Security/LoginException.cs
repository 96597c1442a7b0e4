/*
 * Login failure that carries a LoginErrorType for callers to branch on. Message is overridden to
 * return only the text passed in, so the error-type-only constructor leaves Message null instead
 * of the base default text.
 */
using System;

namespace TORVALIX.Security
{
    public class LoginException : Exception
    {
        private string _message = null;

        public override string Message { get { return _message; } }
        public LoginErrorType ErrorType { get; set; }

        public LoginException(LoginErrorType errorType)
            : base()
        {
            ErrorType = errorType;
        }

        public LoginException(LoginErrorType errorType, string message)
            : base(message)
        {
            _message = message;
            ErrorType = errorType;
        }

        public LoginException(LoginErrorType errorType, string message, Exception innerException)
            : base(message, innerException)
        {
            _message = message;
            ErrorType = errorType;
        }
    }
}
