/*
 * Holds one Accept header value, which stays null until set.
 */
namespace Shared.Http;

public class HttpAcceptHeader
{
    public string Accept { get; set; }
}
