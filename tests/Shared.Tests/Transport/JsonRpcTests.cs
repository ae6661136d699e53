/*
 * Runs two JSON-RPC endpoints over a connected loopback socket pair and checks calls in both
 * directions. Each endpoint wraps its socket in SocketCommunication with newline-delimited text
 * messages. The service side answers the configurator's logout and get-status calls through a
 * subclass that records logout. The client side exposes a disconnect target that captures the raw
 * JSON parameter. Disposing the client must raise Disconnected on the service.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Shared.Base.Stream;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Communication.Rpc.Factory;
using Shared.Service;
using Shared.Service.Configurator.Contracts;
using Shared.Service.Interfaces;
using Shared.Ssl.Server;
using StreamJsonRpc;
using Xunit;

namespace Shared.Tests.Transport;

/// <summary>
/// The configurator service as the headless start serves it; "logout" is protected there.
/// </summary>
internal class TestConfiguratorService() : ConfiguratorJsonRpcService(null!, new StatusHandler())
{
    /// <summary>
    /// Completed by Logout. TrySetResult keeps a second logout from throwing.
    /// </summary>
    public readonly TaskCompletionSource LoggedOut = new();

    protected override void Logout() => LoggedOut.TrySetResult();

    /// <summary>
    /// A minimal config handler: never suspended, and reload does nothing. Status echoes
    /// ShowDetails into the text, giving "details True", or "details " for a null contract.
    /// </summary>
    private class StatusHandler : IServiceConfigHandler
    {
        public bool Suspended => false;
        public Task ReloadAsync() => Task.CompletedTask;
        public StatusResponseContract GetStatus(StatusContract? statusContract) =>
            new() { Status = $"details {statusContract?.ShowDetails}" };
    }
}

public class JsonRpcTests
{
    public class DriverSide
    {
        public readonly TaskCompletionSource<JsonElement> Disconnected = new();

        /// <summary>
        /// Single-object deserialization hands the whole params object over as one JsonElement, so
        /// the wire names can be checked as they were sent.
        /// </summary>
        [JsonRpcMethod("disconnect", UseSingleObjectParameterDeserialization = true)]
        public void Disconnect(JsonElement gateway) => Disconnected.TrySetResult(gateway);
    }

    /// <summary>
    /// Binds a listener to an ephemeral loopback port and connects a client to it. It returns the
    /// accepted server socket with the client; the listener is disposed once the pair exists.
    /// </summary>
    internal static (Socket, Socket) SocketPair()
    {
        using var listener = new Socket(SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        listener.Listen();
        var client = new Socket(SocketType.Stream, ProtocolType.Tcp);
        client.Connect(listener.LocalEndPoint!);
        return (listener.Accept(), client);
    }

    [Fact]
    public async Task CallsTravelBothWaysOverTextLinesWithProtectedMethodsAndWireNames()
    {
        var (serverSocket, clientSocket) = SocketPair();
        var service = new TestConfiguratorService();
        var driverSide = new DriverSide();
        using var serviceRpc = JsonRpcFactory.CreateJsonRpc(
            new TextLineStreamToMessageCommunication(new SocketCommunication(serverSocket, "service")), "service", service);
        using var clientRpc = JsonRpcFactory.CreateJsonRpc(
            new TextLineStreamToMessageCommunication(new SocketCommunication(clientSocket, "client")), "client", driverSide);
        serviceRpc.StartListening();
        clientRpc.StartListening();

        // Each call is bounded by ten seconds, so a stalled connection fails rather than hangs.
        await clientRpc.InvokeAsync("logout").WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(service.LoggedOut.Task.IsCompleted);
        var status = await clientRpc.InvokeWithParameterObjectAsync<StatusResponseContract>("get-status",
            new StatusContract { ShowDetails = true }).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("details True", status.Status);

        // Readonly fields with kebab-case names, as the driver contracts use them.
        await serviceRpc.NotifyWithParameterObjectAsync("disconnect", new DisconnectedGateway("site1", "gw1"));
        // The notification carries DisconnectedGateway's fields under the kebab-case names site-id
        // and gw-id.
        var gateway = await driverSide.Disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("site1", gateway.GetProperty("site-id").GetString());
        Assert.Equal("gw1", gateway.GetProperty("gw-id").GetString());

        var disconnected = new TaskCompletionSource();
        // The handler is subscribed before the client is disposed, so the event cannot be missed.
        serviceRpc.Disconnected += (_, _) => disconnected.TrySetResult();
        clientRpc.Dispose();
        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
