/*
 * Exception carrying a message and optional inner exception, caught by the license acquirer to
 * report failures.
 */
using System;

namespace ObvoRa
{
    public class SolmeliaException : Exception
    {
        public SolmeliaException(string message)
            : base(message)
        {
        }

        public SolmeliaException(string message, Exception inner)
            : base(message, inner)
        { 
        }
    }
}
