/*
 * Wraps an RPC link to the VPN driver and re-raises driver traffic as events. Outgoing calls go
 * through SendNotification or the two SendRequest overloads, which turn transport failures into
 * IOException after reporting the link as disconnected. Incoming notifications reach the public
 * Handle methods through the VpnDriverRpcService built in the constructor. If a multi-user filter
 * loads at construction, deploy maps the first site's allocated IPv4, and undeploy, close and
 * every disconnect remove that mapping. Connect must come before sending: it reports Connected and
 * then sends a hello.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.Base.Exceptions;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Client.Logic.Components.VpnDriver.DriverCommunication;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Communication.Rpc;
using Shared.Debug;
using Shared.Extensions;
using Shared.Service.Interfaces;
using Shared.Ssl;
using Shared.Utility;
using Shared.Vpn;
using StreamJsonRpc;

namespace Shared.Client.Logic.Components.VpnDriver;

public class VpnDriverCommunication
{
    /// <summary>
    /// Set only when shim_mum_enable succeeds, and checked by both mapping helpers before they
    /// touch the filter.
    /// </summary>
    private readonly bool _isMultiClient;
    private readonly VpnRpc _rpc;

    public event ErrorDelegate? OnError;
    public event SiteStatusChangedDelegate? OnSiteStatusChanged;
    public event CommunicationStatusChangedDelegate? OnStatusChanged;

    public event ControlChannelMessageReceivedDelegate? OnSendToMessageReceived;
    public event ControlChannelErrorReceivedDelegate? OnSendToErrorReceived;

    public delegate void PauseOrResumeDelegate(bool pause);
    public event PauseOrResumeDelegate? OnPauseOrResumeReceived;

    public delegate void NetworkIdleStatusDelegate(uint secondsIdle);
    public event NetworkIdleStatusDelegate? OnNetworkIdleStatusReceived;

    public VpnDriverCommunication(ITextCommunicationFactory vpnDriverCommunicationFactory)
    {
        // The handler gets this instance, so driver notifications come back into the Handle
        // methods below.
        var notificationHandler = new VpnDriverRpcService(this);
        _rpc = new VpnRpc(notificationHandler, vpnDriverCommunicationFactory);
        _rpc.OnDisconnected += HandleDisconnect;

        // NO_DLL is the plain single-user case and logs nothing. Any other non-success result is
        // only warned about, and multi-user mode stays off.
        var result = SslWrapper.shim_mum_enable();
        if (result == SslWrapper.ShimMumResult.Success)
        {
            _isMultiClient = true;
            Log.Info("Multi-user mode enabled");
        }
        else if (result != SslWrapper.ShimMumResult.NO_DLL)
        {
            Log.Warn($"Multi-user install found, but filter failed to load, error={result}");
        }
    }

    public void HandlePauseResume(bool pause)
    {
        var verb = pause ? "Pause" : "Resume";
        Log.Info($"'{verb}' received from the driver.");
        OnPauseOrResumeReceived?.Invoke(pause);
    }

    public void HandleNetworkIdleStatus(uint secondsIdle)
    {
        Log.Debug($"Network being idle for {secondsIdle} seconds received from the driver.");
        OnNetworkIdleStatusReceived?.Invoke(secondsIdle);
    }

    public void Connect()
    {
        _rpc.Connect();
        // Connected is reported as soon as _rpc.Connect returns. A failing hello is only logged by
        // HandleHello, so Connect still succeeds.
        SetStatus(VpnDriverCommunicationStatus.Connected);
        HandleHello();
    }

    void MumRemoveMapping()
    {
        if (_isMultiClient)
        {
            Log.Info("Removing multi-user mapping");
            SslWrapper.shim_mum_remove_mapping();
        }
    }

    void MumAddMapping(string? ip)
    {
        if (_isMultiClient && ip != null)
        {
            Log.Info($"Adding multi-user mapping for {ip}");
            SslWrapper.shim_mum_add_mapping(ip);
        }
    }

    public void Close()
    {
        // Subscribers see Disconnected and the mapping is dropped before the RPC link itself is
        // closed.
        HandleDisconnect();
        _rpc.Close();
        MumRemoveMapping();
    }

    public void Deploy(SiteConfig siteConfig)
    {
        Log.Trace("deploy");
        SendRequest("deploy", siteConfig);
        // Sites! expects at least one site, and only the first one's AllocatedIpv4 is mapped. A
        // null address skips mapping. The mapping is added only after the deploy request returns
        // without throwing.
        MumAddMapping(siteConfig.Sites![0].AllocatedIpv4);
    }

    public void UnDeploy()
    {
        Log.Trace("undeploy");
        SendNotification("undeploy", null);
        MumRemoveMapping();
    }

    public void Disconnect(DisconnectedGateway disconnectedGateway)
    {
        Log.Trace("disconnect");
        SendNotification("disconnect", disconnectedGateway);
    }

    public void SetLogLevel(LogLevel logLevel)
    {
        Log.Trace("setloglevel");
        var logLevelText = logLevel.ToString();
        // The driver answers with an int, and 0 means success. If the driver returns a remote
        // error, the generic SendRequest reports it through OnError and returns default, which is
        // 0 for int. In that case no exception is thrown here.
        var result = SendRequest<int>("setloglevel", logLevelText);
        if (result != 0)
            throw new OperationFailedException("Couldn't set loglevel");
    }

    public void LogExtraInfo()
    {
        Log.Trace("log-extra-info");
        try
        {
            // A best effort, do not worry too much.
            SendRequest("log-extra-info", null, 1000); // One second
        }
        catch (Exception)
        {
            Log.Warn("Failed to request logging of extra information.");
        }
    }

    /// <summary>
    /// Shared by Close, every transport-failure path and the RPC's OnDisconnected event, so
    /// subscribers hear Disconnected on all of them.
    /// </summary>
    void HandleDisconnect()
    {
        SetStatus(VpnDriverCommunicationStatus.Disconnected);
        MumRemoveMapping();
    }

    void SetStatus(VpnDriverCommunicationStatus status)
    {
        NotifyOnStatusChanged(status);
    }

    void SendNotification(string method, object? parameter)
    {
        try
        {
            _rpc.Notification(method, parameter);
        }
        catch (Exception exception) when (
            exception is IOException or TaskCanceledException or AggregateException)
        {
            HandleDisconnect();
            throw new IOException(exception.Message);
        }
    }

    void SendRequest(string method, object? parameters, int? timeoutMilliseconds = null)
    {
        try
        {
            _rpc.Request(method, parameters, timeoutMilliseconds);
        }
        catch (AggregateException ae) when (ae.InnerException is RemoteInvocationException re)
        {
            // A remote error wrapped in an AggregateException is reported through OnError and
            // rethrown as RpcException with the same code and message. This filter is checked
            // before the broader one below, so such an error leaves the link open.
            HandleError((VpnErrorCode)re.ErrorCode, re.Message);
            throw new RpcException(new RpcError { Code = re.ErrorCode, Message = re.Message });
        }
        catch (Exception exception) when (
            exception is IOException or TaskCanceledException or AggregateException)
        {
            // Any other AggregateException, IOException or TaskCanceledException closes the RPC
            // link before reporting the disconnect. It then surfaces as IOException carrying only
            // the message.
            _rpc?.Close();
            HandleDisconnect();
            throw new IOException(exception.Message);
        }
    }

    T? SendRequest<T>(string method, params object[] parameters)
    {
        try
        {
            // Here a RemoteInvocationException is caught directly rather than unwrapped from an
            // AggregateException. After OnError it is swallowed, and default is returned.
            return _rpc.Request<T>(method, parameters);
        }
        catch (RemoteInvocationException re)
        {
            HandleError((VpnErrorCode)re.ErrorCode, re.Message);
            return default;
        }
        catch (Exception exception) when (
            exception is IOException or TaskCanceledException or AggregateException)
        {
            HandleDisconnect();
            throw new IOException(exception.Message);
        }
    }

    public void HandleOnLogDelegate(string logMessage)
    {
        Log.Debug($"Log:{logMessage}");
    }

    public void HandleError(VpnErrorCode vpnErrorCode, string message)
    {
        OnError?.Invoke(vpnErrorCode, message);
    }

    public void HandleOnStatusDelegate(Dictionary<string, SiteStatus> sites, string? ip4, string? ip6)
    {
        if (Log.IsDebugEnabled)
        {
            Log.Debug($"OnStatus: '{Utility.Json.Serializer.ToJson(sites)}'");
        }

        // The raw dictionary is wrapped in a Sites object, and the driver's ip4 and ip6 are
        // forwarded unchanged, nulls included.
        NotifyOnSiteStatusesChanged(new Sites.Types.Sites(sites), ip4, ip6);
    }

    public void SendToMessage(VpnDriverControlChannelMessageContract contract)
    {
        if (Log.IsTraceEnabled)
        {
            Log.Trace($"'{Utility.Json.Serializer.ToJson(contract)}'");
        }

        // Every outgoing control-channel message gets this same fixed Id, overwriting any value
        // the caller set.
        contract.Id = "staticid";
        SendNotification("send-to", contract);
    }

    public void HandleOnSendToMessage(string id, string siteId, object message)
    {
        if (Log.IsDebugEnabled)
        {
            Log.Debug($"'{id}', '{siteId}', '{Utility.Json.Serializer.ToJson(message)}'");
        }
        // The id is only logged; subscribers receive just the site id and the message.
        OnSendToMessageReceived?.Invoke(siteId, message);
    }

    public void HandleOnSendToError(string id, string siteId)
    {
        Log.Debug($"'{id}', '{siteId}'");
        OnSendToErrorReceived?.Invoke(siteId);
    }

    public void HandleHello()
    {
        try
        {
            // Only IOException is caught, which SendNotification raises for transport failures
            // after reporting the disconnect. The hello is therefore best effort.
            SendNotification("hello", null);
        }
        catch (IOException e)
        {
            Log.Warn($"Unable to send notification '{e.Message}'");
        }
    }

    void NotifyOnSiteStatusesChanged(Sites.Types.Sites sites, string? ip4, string? ip6)
    {
        OnSiteStatusChanged?.Invoke(sites, ip4, ip6);
    }

    void NotifyOnStatusChanged(VpnDriverCommunicationStatus status)
    {
        OnStatusChanged?.Invoke(status);
    }
}
