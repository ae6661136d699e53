using Shared.Client.Logic.Components.Controller.Types;
using Shared.Http;

namespace Shared.Communication.Rpc.Fetcher.Factory;

public class MultiFetcherEndpoint
{
    public MultiFetcherEndpoint(int connectionTimeout)
    {
    }

    public RestFetcher GetFetcher(ControllerUrl url, string? overrideSrcIp, string caCertificate, HttpAcceptHeader acceptHeader)
    {
        throw new NotImplementedException();
    }
}
