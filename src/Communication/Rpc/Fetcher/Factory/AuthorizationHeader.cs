/*
 * Carries the Authorization value that RestFetcher adds to requests without validation.
 */
namespace Shared.Communication.Rpc.Fetcher.Factory;

public class AuthorizationHeader
{
    public string Authorization { get; set; }
}
