/*
 * Starts a communication server and, for each connection it opens, wraps the communication in a
 * TextLineStreamToMessageCommunication and attaches a JSON-RPC endpoint backed by a new service
 * object from the factory. Each RPC endpoint disposes itself when its connection disconnects.
 */
using System;
using StreamJsonRpc;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.Rpc.Factory;
using Shared.Service.Interfaces;

namespace Shared.Service;

public class ServiceListener : IDisposable
{
	private readonly IServiceServerCommunicationFactory _communicationServerFactory;
	private readonly IJsonRpcServiceOnConnectionFactory _serviceFactory;
	private readonly string _workingDirectory;
	private ICommunicationServer _communicationServer;

	public ServiceListener(IServiceServerCommunicationFactory communicationServerFactory, IJsonRpcServiceOnConnectionFactory serviceFactory, string workingDirectory = null)
	{
		_communicationServerFactory = communicationServerFactory;
		_serviceFactory = serviceFactory;
		_workingDirectory = workingDirectory;
	}

	public void Dispose()
	{
		// Only affects the server created by Start; before Start this does nothing.
		_communicationServer?.Dispose();
	}

	public void Start()
	{
		_communicationServer = _communicationServerFactory.Create(_workingDirectory, true);
		_communicationServer.OnConnectionOpen += OnConnectionOpen;
	}

	private void OnConnectionOpen(ICommunication communication)
	{
		var newCommunication = new TextLineStreamToMessageCommunication(communication);
		var rpc = JsonRpcFactory.CreateJsonRpc(newCommunication, "HeadlessRpc", _serviceFactory.CreateService(), true);
		rpc.Disconnected += (sender, e) =>
		{
			rpc.Dispose();
		};
		rpc.StartListening();
	}
}
