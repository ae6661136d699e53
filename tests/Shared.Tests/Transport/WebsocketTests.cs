/*
 * Checks the websocket front of the client's UI listeners on loopback ports. One test shows the
 * upgrade is granted only with the configured token. The other shows that a client message sent in
 * two fragments is joined, handed to JSON-RPC as one message, and answered as one message.
 * FreePort holds a port just long enough to read its number, and the listener then binds it.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Shared.Client.Logic.Factory;
using Shared.Client.Service;
using Shared.Communication.Rpc.Factory;
using Shared.Ssl.Server;
using Shared.Websocket.Server;
using Xunit;

namespace Shared.Tests.Transport;

public class WebsocketTests
{
    /// <summary>
    /// Binds port 0, reads the port the system assigned and releases it for the caller to use.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task UiListenerUpgradesOnlyWithTheToken()
    {
        var port = FreePort();
        // Left open: its Dispose also tears down the live app handler, which this test does not use.
        var listener = new TcpServiceListener(new EmpowerLiveAppFactory(null!, false), port, false, "secret");
        listener.Start();

        using var refused = new ClientWebSocket();
        // A wrong token makes the upgrade fail, which ClientWebSocket reports as
        // WebSocketException.
        await Assert.ThrowsAsync<WebSocketException>(() =>
            refused.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/?token=wrong"), CancellationToken.None));

        using var accepted = new ClientWebSocket();
        await accepted.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/?token=secret"), CancellationToken.None)
            .WaitAsync(TimeSpan.FromSeconds(10));
        // The right token completes the handshake and leaves the socket Open.
        Assert.Equal(WebSocketState.Open, accepted.State);
    }

    [Fact]
    public async Task MaskedFragmentedClientMessagesReachJsonRpcAndAnswersComeBack()
    {
        var port = FreePort();
        var service = new TestConfiguratorService();
        using var listener = new TcpSocketListener(port, "ui", quitOnConnectionLost: true);
        // Each accepted connection is wrapped in a websocket server connection, started, and bound
        // to the configurator service for JSON-RPC, with the setup run on the thread pool.
        listener.OnConnectionOpen += communication => Task.Run(() =>
        {
            var connection = new WebsocketServerConnection(communication, "ui");
            Assert.True(connection.Start(null));
            JsonRpcFactory.CreateJsonRpc(connection, "ui", service).StartListening();
        });
        listener.Start();

        using var ui = new ClientWebSocket();
        await ui.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
        // The request is split into a non-final and a final text frame, and only the two together
        // form valid JSON, so the server must join the fragments before parsing. ClientWebSocket
        // masks client frames as the websocket protocol requires.
        await ui.SendAsync(Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"id\":7,"), WebSocketMessageType.Text, false, default);
        await ui.SendAsync(Encoding.UTF8.GetBytes("\"method\":\"logout\"}"), WebSocketMessageType.Text, true, default);

        var buffer = new byte[1024];
        // The answer must arrive as one complete message carrying request id 7 and a result.
        var result = await ui.ReceiveAsync(buffer, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
        var answer = Encoding.UTF8.GetString(buffer, 0, result.Count);
        Assert.True(result.EndOfMessage);
        Assert.Contains("\"id\":7", answer);
        Assert.Contains("\"result\"", answer);
        Assert.True(service.LoggedOut.Task.IsCompleted);

        // A normal close handshake completes and leaves the socket Closed.
        await ui.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(WebSocketState.Closed, ui.State);
    }
}
