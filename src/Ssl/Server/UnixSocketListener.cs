using System.IO;
using System.Net.Sockets;

namespace Shared.Ssl.Server;

/// <summary>
/// Listens on a Unix socket file and keeps accepting connections. The file is removed on dispose.
/// </summary>
public class UnixSocketListener : SocketListener
{
	private readonly string _path;
	private readonly bool _replaceExisting;

	public UnixSocketListener(string path, string name, bool replaceExisting)
		: base(name, quitOnConnectionLost: false)
	{
		_path = path;
		_replaceExisting = replaceExisting;
	}

	public override void Dispose()
	{
		base.Dispose();
		File.Delete(_path);
	}

	protected override Socket CreateListenerSocket()
	{
		if (_replaceExisting)
		{
			File.Delete(_path);
		}
		var listen = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
		listen.Bind(new UnixDomainSocketEndPoint(_path));
		return listen;
	}
}
