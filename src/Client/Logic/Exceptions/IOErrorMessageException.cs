/*
 * Subtype of ErrorMessageException whose error code is always 0.
 */
namespace Shared.Client.Logic.Exceptions;

public class IOErrorMessageException : ErrorMessageException
{
    public IOErrorMessageException(string message) : base(message)
    {
    }
}
