/*
 * Exception type that adds nothing beyond System.Exception itself.
 */
using System;

namespace TORVALIX.Store.Services.Async
{
    public class MultipleRequestException : System.Exception
    {
       
    }
}
