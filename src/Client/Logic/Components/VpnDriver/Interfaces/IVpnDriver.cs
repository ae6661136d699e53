/*
 * Contract every VPN driver meets: connect, close and undeploy calls, pushes of site
 * configuration, log level and disconnected gateways, and events for site status, errors and
 * network idle state, on top of control-channel messaging and disposal.
 */
using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Debug;
using Shared.Vpn;

namespace Shared.Client.Logic.Components.VpnDriver.Interfaces;

public interface IVpnDriver : IDisposable, IVpnDriverControlChannelCommunication
{
    event SiteStatusChangedDelegate OnSiteStatusChanged;
    event ErrorDelegate OnError;
    event NetworkIdleStatusDelegate OnNetworkIdleStatus;
    bool OutOfSync { get; }

    string DriverName { get; }
    void Connect();
    void Close();
    void UnDeploy();
    void SynchronizeSiteConfig(SiteConfig siteConfig);
    void SetLogLevel(LogLevel logLevel);
    void GatewayDisconnected(List<DisconnectedGateway> disconnectedSites);
    /// <summary>
    /// The default body does nothing, so implementers may leave it out.
    /// </summary>
    void LogExtraInfo()
    { }
}
