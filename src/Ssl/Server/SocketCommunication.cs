using Shared.Base.Stream.Interfaces;
using System.Net.Sockets;

namespace Shared.Ssl.Server;

public class SocketCommunication : ICommunication
{
	public SocketCommunication(Socket socket, string name)
	{
	}

	public void Dispose()
	{
		throw new NotImplementedException();
	}
}
