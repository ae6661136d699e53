using System.Net.Sockets;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Service.Interfaces;
using Shared.Ssl.Server;

namespace Client.Platform;

/// <summary>
/// Connects to the VPN driver's Unix socket. Each JSON message goes on one line.
/// </summary>
public class DriverCommunicationFactory(string socketPath) : ITextCommunicationFactory
{
    /// <summary>
    /// A driver that does not listen gives an IOException, which the driver link treats as a
    /// failed connect and retries later.
    /// </summary>
    public ITextMessageCommunication Create()
    {
        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        try
        {
            socket.Connect(new UnixDomainSocketEndPoint(socketPath));
        }
        catch (SocketException e)
        {
            socket.Dispose();
            throw new IOException($"Cannot connect to the VPN driver at '{socketPath}': {e.Message}", e);
        }
        return new TextLineStreamToMessageCommunication(new SocketCommunication(socket, "VpnDriver"));
    }
}
