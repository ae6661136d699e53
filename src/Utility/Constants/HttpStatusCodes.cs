/*
 * Names HTTP status codes 401 and 500 as integer constants.
 */
namespace Shared.Utility.Constants;

public static class HttpStatusCodes
{
    public const int HttpUnauthorized = 401;
    public const int HttpInternalServerError = 500;
}
