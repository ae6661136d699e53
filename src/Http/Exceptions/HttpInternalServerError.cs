namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 500 Internal Server Error.
/// </summary>
public class HttpInternalServerError : HttpException
{
    public HttpInternalServerError(string body, string? message = null) : base(500, body, message)
    {
    }
}
