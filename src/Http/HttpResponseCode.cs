namespace Shared.Http;

public static class HttpResponseCode
{
    /// <summary>
    /// True for the statuses by which the controller rejects what the user entered: a malformed
    /// request (400) or wrong credentials, code or password (401).
    /// </summary>
    public static bool IsHttpErrorInvalidInput(int statusCode)
    {
        return statusCode is 400 or 401;
    }
}
