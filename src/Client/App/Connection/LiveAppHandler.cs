using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Factory;

namespace Shared.Client.App.Connection;

public class LiveAppHandler
{
    private readonly EmpowerLiveAppFactory _empowerLiveAppFactory;
    private readonly bool _quitOnConnectionLost;
    private readonly Action _onShutdown;
    private readonly List<EmpowerLiveApp> _liveApps = new();

    public LiveAppHandler(EmpowerLiveAppFactory empowerLiveAppFactory, bool quitOnConnectionLost, Action onShutdown)
    {
        _empowerLiveAppFactory = empowerLiveAppFactory;
        _quitOnConnectionLost = quitOnConnectionLost;
        _onShutdown = onShutdown;
    }

    public EmpowerLiveApp? CreateLiveApp(ITextMessageCommunication connection)
    {
        var liveApp = _empowerLiveAppFactory.Create(connection);
        lock (_liveApps)
        {
            _liveApps.Add(liveApp);
        }
        return liveApp;
    }

    /// <summary>
    /// True when a UI answers within the timeout; with no UI connected none answers.
    /// </summary>
    public async Task<bool> PingAsync(int timeoutMilliseconds)
    {
        EmpowerLiveApp[] liveApps;
        lock (_liveApps)
        {
            liveApps = _liveApps.ToArray();
        }
        var answers = await Task.WhenAll(liveApps.Select(liveApp => liveApp.PingAsync(timeoutMilliseconds)));
        return answers.Contains(true);
    }

    /// <summary>
    /// Forgets every live app; with killConnections their connections are closed too.
    /// </summary>
    public void Dispose(bool killConnections)
    {
        lock (_liveApps)
        {
            if (killConnections)
            {
                _liveApps.ForEach(liveApp => liveApp.Dispose());
            }
            _liveApps.Clear();
        }
    }
}
