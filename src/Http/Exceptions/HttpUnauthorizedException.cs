/*
 * Fixes status 401; HttpResponseCode.IsHttpErrorInvalidInput counts this status as rejected user
 * input.
 */
namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 401 Unauthorized.
/// </summary>
public class HttpUnauthorizedException : HttpException
{
    public HttpUnauthorizedException(string body, string? message = null) : base(401, body, message)
    {
    }
}
