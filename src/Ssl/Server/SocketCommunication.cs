using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Extensions;
using System.Net.Sockets;

namespace Shared.Ssl.Server;

/// <summary>
/// An accepted socket as a byte stream. The stream owns the socket, so disposing closes both.
/// </summary>
public class SocketCommunication : ICommunication
{
	private readonly string _name;

	public SocketCommunication(Socket socket, string name)
	{
		_name = name;
		Stream = new NetworkStream(socket, ownsSocket: true);
	}

	public System.IO.Stream Stream { get; }

	public void Dispose()
	{
		Log.Debug(_name.CreateCallerLog("Closing connection."));
		Stream.Dispose();
	}
}
