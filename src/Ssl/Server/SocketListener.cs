/*
 * Runs a listening socket with a background accept loop and raises OnConnectionOpen with a
 * SocketCommunication for each accepted socket. Derived classes supply the socket through
 * CreateListenerSocket; TcpSocketListener binds a TCP socket to loopback on a given port. By
 * default the loop stops after the first accepted connection, and if accepting fails while
 * running, a new listener socket replaces the old one. Dispose stops the loop and closes the
 * socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Ssl.Server;

public abstract class SocketListener : ICommunicationServer
{
	private readonly string _name;
	/// <summary>
	/// When true, the accept loop ends after handing off the first connection, so only one client
	/// is served.
	/// </summary>
	private readonly bool _quitOnConnectionLost;
		
	private Socket _listenerSocket;
	private bool _running;

	protected SocketListener(string name, bool quitOnConnectionLost = true)
	{
		_name = name;
		_quitOnConnectionLost = quitOnConnectionLost;
	}

	public virtual void Dispose()
	{
		Log.Debug(_name.CreateCallerLog("Disposing"));
		_running = false;
		_listenerSocket?.Dispose();
	}

	public void Start()
	{
		StartNewListener();
		StartAcceptTask();
	}

	private void StartAcceptTask()
	{
		_running = true;
		Task.Run(async () =>
		{
			while (_running)
			{
				try
				{
					var socket = await _listenerSocket.AcceptAsync();
					if (socket != null)
					{
						NotifyOnConnectionOpen(new SocketCommunication(socket, _name));
						if (_quitOnConnectionLost)
						{
							_running = false;
							break;
						}
					}
				}
					catch (SocketException e)
				{
					// A SocketException after Dispose cleared _running comes from closing the
					// socket; continue re-checks the loop condition, which then exits.
					if (!_running)
					{
						continue;
					}
					Log.Warn(_name.CreateCallerLog($"Listener stopped working unexpectedly: '{e.Message}'."));
					// If recreating fails, StartNewListener throws inside the task, which ends the
					// accept loop.
					StartNewListener();
				}
			}
		});
	}

	private void StartNewListener()
	{
		try
		{
			Log.Debug(_name.CreateCallerLog("Prepare listening."));
			_listenerSocket = CreateListenerSocket();
			// int.MaxValue asks for the largest backlog; the system may lower it to its own limit.
			_listenerSocket.Listen(int.MaxValue);
			Log.Info(_name.CreateCallerLog($"Started listening on '{_listenerSocket.LocalEndPoint}'."));
		}
		catch (SocketException e)
		{
			Log.Fatal(_name.CreateCallerLog($"Couldn't start listening due to '{e.Message}'."));
			// Socket errors are logged and rethrown as a plain IOException; other errors are
			// logged and rethrown unchanged.
			throw new IOException("Couldn't start listening socket.");
		}
		catch (Exception e)
		{
			Log.Fatal(_name.CreateCallerLog($"Error during listener start: '{e.Message}'."));
			throw;
		}
	}

	/// <summary>
	/// Creates the actual listener socket.
	/// </summary>
	protected abstract Socket CreateListenerSocket();

	public event ConnectionOpenDelegate OnConnectionOpen;

	private void NotifyOnConnectionOpen(ICommunication communication)
	{
		OnConnectionOpen?.Invoke(communication);
	}
}

public class TcpSocketListener : SocketListener
{
	private int _port;
	public TcpSocketListener(int port, string name, bool quitOnConnectionLost = true)
		: base(name, quitOnConnectionLost)
	{
		_port = port;
	}

	protected override Socket CreateListenerSocket()
	{
		var listen = new Socket(SocketType.Stream, ProtocolType.Tcp);
		listen.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
		// Bound to the loopback address, so only processes on the same machine can connect.
		listen.Bind(new IPEndPoint(IPAddress.Loopback, _port));
		return listen;
	}
}
