namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 406 Not Acceptable.
/// </summary>
public class HttpNotAcceptableException : HttpException
{
    public HttpNotAcceptableException(string body, string? message = null) : base(406, body, message)
    {
    }
}
