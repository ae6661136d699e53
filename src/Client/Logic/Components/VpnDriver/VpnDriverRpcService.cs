/*
 * Target object whose methods the VPN driver calls over JSON-RPC, under the names given in the
 * attributes. Each method only forwards its arguments to the shared VpnDriverCommunication, so all
 * state and handling live there.
 */
using System.Collections.Generic;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Debug;
using Shared.Vpn;
using StreamJsonRpc;

namespace Shared.Client.Logic.Components.VpnDriver;

public class VpnDriverRpcService
{
    private readonly VpnDriverCommunication _vpnDriverCommunication;

    public VpnDriverRpcService(VpnDriverCommunication vpnDriverCommunication)
    {
        _vpnDriverCommunication = vpnDriverCommunication;
    }

    [JsonRpcMethod("error")]
    public void Error(int code, string message)
    {
        // The driver's integer code is cast straight to VpnErrorCode.
        _vpnDriverCommunication.HandleError((VpnErrorCode)code, message);
    }

    [JsonRpcMethod("status")]
    public void Status(string id, Dictionary<string, SiteStatus> sites, string? ip4 = null, string? ip6 = null)
    {
        // The id argument is not forwarded; ip4 and ip6 become null when the driver omits them.
        _vpnDriverCommunication.HandleOnStatusDelegate(sites, ip4, ip6);
    }

    [JsonRpcMethod("log")]
    public void Log(string message)
    {
        _vpnDriverCommunication.HandleOnLogDelegate(message);
    }

    /// <summary>
    /// Single-object deserialization reads the whole params object into one VpnSendToContract
    /// instead of binding parameters by name.
    /// </summary>
    [JsonRpcMethod("send-to", UseSingleObjectParameterDeserialization = true)]
    public void SendToMessage(VpnSendToContract contract)
    {
        _vpnDriverCommunication.HandleOnSendToMessage(contract.id, contract.siteId, contract.message);
    }

    [JsonRpcMethod("send-to-error")]
    public void SendToError(string id, string siteId)
    {
        _vpnDriverCommunication.HandleOnSendToError(id, siteId);
    }

    [JsonRpcMethod("pause")]
    public void Pause()
    {
        // Pause and resume share one handler, with true meaning pause.
        _vpnDriverCommunication.HandlePauseResume(true);
    }

    [JsonRpcMethod("resume")]
    public void Resume()
    {
        _vpnDriverCommunication.HandlePauseResume(false);
    }

    [JsonRpcMethod("network-idle-status")]
    public void NetworkIdleStatus(uint idle)
    {
        _vpnDriverCommunication.HandleNetworkIdleStatus(idle);
    }

    [JsonRpcMethod("hello")]
    public void Hello()
    {
        _vpnDriverCommunication.HandleHello();
    }
}
