/*
 * Owns the one JSON-RPC connection to the VPN driver, built over a channel from the injected
 * factory, with VpnDriverRpcService answering the driver's calls. Every method takes _threadLock,
 * so connecting, closing, notifying and requesting never overlap. Connect must run first: before
 * it, notifications and the timed Request do nothing, while the generic Request dereferences _rpc
 * directly.
 */
using System;
using Shared.Communication.Rpc.Factory;
using Shared.Service.Interfaces;
using StreamJsonRpc;
using Shared.Communication;
using Shared.Debug;
using Microsoft.VisualStudio.Threading;

namespace Shared.Client.Logic.Components.VpnDriver;

public class VpnRpc
{
    private readonly VpnDriverRpcService _service;
    private readonly ITextCommunicationFactory _vpnDriverCommunicationFactory;
    private JsonRpc _rpc;
    private readonly object _threadLock;

    public delegate void DisconnectedDelegate();

    public event DisconnectedDelegate OnDisconnected;

    public VpnRpc(VpnDriverRpcService service, ITextCommunicationFactory vpnDriverCommunicationFactory)
    {
        _service = service;
        _vpnDriverCommunicationFactory = vpnDriverCommunicationFactory;
        _threadLock = new object();
    }

    public void Close()
    {
        lock(_threadLock)
        {
            if(_rpc == null)
            {
                Log.Warn($"RPC not started");
                return;
            }

            // Unhooking before Dispose keeps a deliberate close from raising OnDisconnected.
            _rpc.Disconnected -= RpcOnDisconnected;
            _rpc.Dispose();
            _rpc = null;
        }
    }

    public void Connect()
    {
        lock (_threadLock)
        {
            if (_rpc != null)
            {
                Log.Debug("RPC already started");
                // Close re-enters the same lock, which Monitor allows on one thread, and tears the
                // old connection down before a new one is made.
                Close();
                _rpc = null;
            }

            try
            {
                var communication = _vpnDriverCommunicationFactory.Create();
                _rpc = JsonRpcFactory.CreateJsonRpc(communication, "VpnRpc", _service);
                _rpc.Disconnected += RpcOnDisconnected;
                _rpc.StartListening();
            }
            catch (InvalidOperationException e)
            {
                // Every setup failure reaches callers as an IOException wrapping the original.
                throw new System.IO.IOException(e.Message, e);
            }
            catch (Exception e)
            {
                throw new System.IO.IOException(e.Message, e);
            }
        }
    }

    private void RpcOnDisconnected(object sender, JsonRpcDisconnectedEventArgs e)
    {
        OnDisconnected?.Invoke();
    }

    public void Notification(string method, object parameter)
    {
        lock (_threadLock)
        {
            if (parameter == null)
            {
                // Notifications are fire-and-forget; a null parameter sends the call with no
                // parameters at all.
                _rpc?.NotifyAsync(method).Forget();
                return;
            }

            _rpc?.NotifyWithParameterObjectAsync(method, parameter).Forget();
        }
    }

    public void Request(string method, object parameters, int? timeoutMilliseconds)
    {
        lock(_threadLock)
        {
            using var cts = CommunicationHelper.GetTimeoutTokenSource(timeoutMilliseconds);
            // The timeout token both cancels the call and bounds the blocking Wait, which runs
            // while the lock is held.
            _rpc?.InvokeWithParameterObjectAsync(method, parameters, cts.Token).Wait(cts.Token);
        }
    }

    public T Request<T>(string method, object parameters)
    {
        lock (_threadLock)
        {
            using var cts = CommunicationHelper.GetTimeoutTokenSource();
            // Uses the default timeout and blocks on Result while the lock is held.
            return _rpc.InvokeWithParameterObjectAsync<T>(method, parameters, cts.Token).Result;
        }
    }
}
