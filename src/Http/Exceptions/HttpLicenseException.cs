namespace Shared.Http.Exceptions;

/// <summary>
/// HTTP 402 Payment Required, the license does not allow it.
/// </summary>
public class HttpLicenseException : HttpException
{
    public HttpLicenseException(string body, string? message = null) : base(402, body, message)
    {
    }
}
