/*
 * Exception type with no state of its own, created with or without a message.
 */
using System;

namespace TORVALIX.Models
{
    public class AccountExistsException : Exception
    {
        public AccountExistsException()
        {
        }
        
        /// <summary>
        /// Hands the message to the base Exception, which returns it from Message.
        /// </summary>
        public AccountExistsException(string message) : base(message)
        {
        }
    }
}
