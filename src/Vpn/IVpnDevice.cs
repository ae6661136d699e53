using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Proxy;

namespace Shared.Vpn;

/// <summary>
/// The in-process device behind ProxyVpnDriver: it takes a deployment and carries the sites'
/// control channels.
/// </summary>
public interface IVpnDevice
{
    event OnProxySiteStatusChangedDelegate? OnSiteStatusChanged;
    event OnProxyControlChannelMessageReceivedDelegate? OnControlChannelMessageReceived;
    event OnProxyControlChannelErrorReceivedDelegate? OnControlChannelErrorReceived;

    void Connect();
    void Deploy(string deploymentJson, string p12, string ca);
    void Logout(bool undeploy = true);
    void SendToServer(VpnDriverControlChannelMessageContract contract);
}
