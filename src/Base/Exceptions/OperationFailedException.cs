/*
 * An exception for an operation that failed, optionally carrying the underlying cause.
 */
namespace Shared.Base.Exceptions;

public class OperationFailedException : Exception
{
    public OperationFailedException(string message) : base(message)
    {
    }

    public OperationFailedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
