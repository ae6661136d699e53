using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Factory;
using Shared.Debug;

namespace Shared.Client.App.Connection;

/// <summary>
/// Keeps one live app per UI connection, and drops it when its connection closes. With
/// quitOnConnectionLost a UI going away shuts the client down.
/// </summary>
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
        liveApp.OnClosed += HandleLiveAppClosed;
        lock (_liveApps)
        {
            _liveApps.Add(liveApp);
        }
        // A connection that closed before the app was listed is dropped now.
        if (liveApp.Closed)
        {
            HandleLiveAppClosed(liveApp);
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
    /// Forgets every live app; with killConnections their connections are closed too. Apps closed
    /// this way do not count as a UI going away.
    /// </summary>
    public void Dispose(bool killConnections)
    {
        EmpowerLiveApp[] liveApps;
        lock (_liveApps)
        {
            liveApps = _liveApps.ToArray();
            _liveApps.Clear();
        }
        if (killConnections)
        {
            foreach (var liveApp in liveApps)
            {
                liveApp.Dispose();
            }
        }
    }

    private void HandleLiveAppClosed(EmpowerLiveApp liveApp)
    {
        bool wasListed;
        lock (_liveApps)
        {
            wasListed = _liveApps.Remove(liveApp);
        }
        if (wasListed && _quitOnConnectionLost)
        {
            Log.Info("The UI has gone; shutting down.");
            _onShutdown();
        }
    }
}
