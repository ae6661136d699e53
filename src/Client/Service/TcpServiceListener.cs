/*
 * Accepts TCP connections on a port, upgrades each to a websocket connection authenticated with an
 * optional UI token, and hands it to a LiveAppHandler that creates the live app. Connections whose
 * handshake fails or for which no live app is created have their raw communication disposed.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection;
using Shared.Client.Logic.Factory;
using Shared.Ssl.Server;
using Shared.Websocket.Server;

namespace Shared.Client.Service;

public class TcpServiceListener : IServiceListener {
    private readonly TcpSocketListener         _tcpListener;
    private readonly LiveAppHandler            _liveAppHandler;
    private readonly string?                   _uiAuthToken;
    public event Action?                       OnShutdown;

    public TcpServiceListener(EmpowerLiveAppFactory empowerLiveAppFactory, int port, bool quitOnConnectionLost, string? uiAuthToken = null) {
        // The lambda reads OnShutdown when it fires, so subscribers added after construction are
        // still reached.
        _liveAppHandler           =  new LiveAppHandler(empowerLiveAppFactory, quitOnConnectionLost, () => OnShutdown?.Invoke());
        _tcpListener              =  new TcpSocketListener(port, "Service", quitOnConnectionLost);
        _tcpListener.OnConnectionOpen += Listener_OnConnectionOpen;
        _uiAuthToken              =  uiAuthToken;
    }

    /// <summary>
    /// The listener is disposed before the handler; killConnections is passed through to the
    /// handler.
    /// </summary>
    public void Dispose(bool killConnections) {
        _tcpListener.Dispose();
        _liveAppHandler.Dispose(killConnections);
    }
    
    public void Dispose() {
        // The parameterless form always passes killConnections as true.
        Dispose(true);
    }

    public void Start() {
        _tcpListener.Start();
    }

    public Task<bool> PingAsync(int timeoutMilliseconds) {
        return _liveAppHandler.PingAsync(timeoutMilliseconds);
    }

    private void Listener_OnConnectionOpen(ICommunication octetCommunication) {
        // Handshake and app creation run on the thread pool, so the listener's callback returns
        // without waiting for them.
        Task.Run(() => {
            var connection = new WebsocketServerConnection(octetCommunication, "Service Listener");
            if (!connection.Start(_uiAuthToken)) {
                octetCommunication.Dispose();
                return;
            }
                
            if (_liveAppHandler.CreateLiveApp(connection) is null) {
                octetCommunication.Dispose();
            }
        });
    }
}
