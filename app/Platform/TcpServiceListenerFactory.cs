using Shared.Client.App;
using Shared.Client.Logic.Factory;
using Shared.Client.Service;

namespace Client.Platform;

/// <summary>
/// Makes the listener the local UI connects to, on 127.0.0.1 at the given port.
/// </summary>
public class TcpServiceListenerFactory(EmpowerLiveAppFactory liveAppFactory, int port, string? uiAuthToken)
    : IServiceListenerFactory
{
    public IServiceListener CreateServiceListener()
    {
        return new TcpServiceListener(liveAppFactory, port, App.DefaultQuitOnConnectionLost, uiAuthToken);
    }
}
