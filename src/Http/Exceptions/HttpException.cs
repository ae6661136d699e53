namespace Shared.Http.Exceptions;

/// <summary>
/// A response with a status the caller did not ask for. The message is the reason phrase, and the
/// body is kept for callers that read the error contract in it.
/// </summary>
public class HttpException : Exception
{
    public HttpException(int statusCode, string body, string? message = null)
        : base(message ?? $"HTTP {statusCode}")
    {
        StatusCode = statusCode;
        Body = body;
    }

    public int StatusCode { get; }
    public string Body { get; }
}
