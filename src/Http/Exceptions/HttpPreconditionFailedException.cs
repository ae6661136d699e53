/*
 * Fixes status 412 on HttpException; body and optional message go to the base unchanged.
 */
namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 412 Precondition Failed.
/// </summary>
public class HttpPreconditionFailedException : HttpException
{
    public HttpPreconditionFailedException(string body, string? message = null) : base(412, body, message)
    {
    }
}
