namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 404 Not Found.
/// </summary>
public class HttpNotFoundException : HttpException
{
    public HttpNotFoundException(string body, string? message = null) : base(404, body, message)
    {
    }
}
