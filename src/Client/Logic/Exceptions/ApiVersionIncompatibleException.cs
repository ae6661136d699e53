/*
 * Wraps an inner exception with a message, keeping the original failure as InnerException.
 */
using System;

namespace Shared.Client.Logic.Exceptions
{
    public class ApiVersionIncompatibleException : Exception
    {
        public ApiVersionIncompatibleException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
