using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Factory;

namespace Shared.Client.App.Connection;

public class LiveAppHandler
{
    public LiveAppHandler(EmpowerLiveAppFactory empowerLiveAppFactory, bool quitOnConnectionLost, Action onShutdown)
    {
    }

    public EmpowerLiveApp? CreateLiveApp(ITextMessageCommunication connection)
    {
        throw new NotImplementedException();
    }

    public Task<bool> PingAsync(int timeoutMilliseconds)
    {
        throw new NotImplementedException();
    }

    public void Dispose(bool killConnections)
    {
        throw new NotImplementedException();
    }
}
