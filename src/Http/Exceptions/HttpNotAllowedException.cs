namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 405 Method Not Allowed.
/// </summary>
public class HttpNotAllowedException : HttpException
{
    public HttpNotAllowedException(string body, string? message = null) : base(405, body, message)
    {
    }
}
