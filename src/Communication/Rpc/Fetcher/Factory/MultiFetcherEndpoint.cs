using Shared.Client.Logic.Components.Controller.Types;
using Shared.Http;

namespace Shared.Communication.Rpc.Fetcher.Factory;

/// <summary>
/// Makes the fetchers for controller endpoints. Each request may take the connection timeout, in
/// seconds, plus the extra seconds its caller adds.
/// </summary>
public class MultiFetcherEndpoint
{
    private readonly int _connectionTimeout;

    public MultiFetcherEndpoint(int connectionTimeout)
    {
        _connectionTimeout = connectionTimeout;
    }

    public RestFetcher GetFetcher(ControllerUrl url, string? overrideSrcIp, string caCertificate, HttpAcceptHeader acceptHeader)
    {
        return new RestFetcher(url.Url, overrideSrcIp, caCertificate, acceptHeader, _connectionTimeout);
    }
}
