/*
 * Adapts a proxy-based VPN device to the IVpnDriver contract by holding one ProxyVpnDevice and
 * relaying its site-status and control-channel events to the driver's own subscribers. Connect
 * marks the driver connected but out of sync; SynchronizeSiteConfig then converts the site config
 * to a JSON deployment and hands it, with the client certificate and CA certificate, to the
 * device. Close, Dispose and UnDeploy all reset the shared connection state and log out of the
 * device.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Debug;
using Shared.Extensions;
using Shared.Utility.Json;
using Shared.Vpn;

namespace Shared.Proxy
{
    public class ProxyVpnDriver : IVpnDriver
    {
        public event ErrorDelegate? OnError;

        public event SiteStatusChangedDelegate? OnSiteStatusChanged;

        public event ControlChannelMessageReceivedDelegate? OnControlChannelMessageReceived;

        public event ControlChannelErrorReceivedDelegate? OnControlChannelErrorReceived;

        public event ConnectionChangedDelegate? OnConnectionChanged;

        public event NetworkIdleStatusDelegate? OnNetworkIdleStatus;

        public bool OutOfSync { get; private set; }

        public bool Connected
        {
            get => _connected;
            private set
            {
                _connected = value;
                // Raised on every assignment, even when the value does not change, so UnDeploy
                // notifies false again when already disconnected.
                OnConnectionChanged?.Invoke(_connected);
            }
        }

        public string DriverName => "SDP_PROXY Driver";

        private bool _connected = false;
        private SiteConfig? _siteConfig;
        private readonly ProxyVpnDevice _proxyVpnDevice;

        public ProxyVpnDriver(IProxyAutoConfig proxyAutoConfig) {
            _proxyVpnDevice = new ProxyVpnDevice(proxyAutoConfig, "localhost", 3128, 3198, 10);
            _proxyVpnDevice.OnSiteStatusChanged += NotifyOnSiteStatusChanged;
            _proxyVpnDevice.OnControlChannelMessageReceived += NotifyOnControlChannelMessageReceived;
            _proxyVpnDevice.OnControlChannelErrorReceived += NotifyOnControlChannelErrorReceived;
        }

        public void Connect() {
            _proxyVpnDevice.Connect();
            // Stays true until a later SynchronizeSiteConfig deploys a config, since no config is
            // deployed yet after a fresh connect.
            OutOfSync = true;
            Connected = true;
        }

        public void Dispose() {
            Log.Info("Disposing ProxyVpnDriver");
            
            Close();
        }

        public void Close() {
            UnDeploy();
        }

        public void UnDeploy() {
            Connected = false;
            OutOfSync = false;
            // Clearing the stored config means that after a reconnect, passing the same config
            // again is not skipped and is deployed anew.
            _siteConfig = null;
            _proxyVpnDevice.Logout(true);
        }

        public void SynchronizeSiteConfig(SiteConfig siteConfig) {
            // Configs are ignored while disconnected, and a config equal by == to the last
            // deployed one is not redeployed.
            if (!Connected || _siteConfig == siteConfig) {
                return;
            }

            _siteConfig = siteConfig;

            Log.Debug($"Site Config received to deploy '{siteConfig}'");

            var deploy = Serializer.ToJson(SiteConfigToDeploy.ConvertToVpnDeployment(siteConfig));

            Log.Debug($"Deploying '{deploy}'.");

            _proxyVpnDevice.Deploy(deploy, _siteConfig.ClientCertificateP12, _siteConfig.CaCert);
            OutOfSync = false;
        }

        public void SetLogLevel(LogLevel logLevel) {
            
        }

        public void GatewayDisconnected(List<Client.Logic.Components.Gateway.Types.DisconnectedGateway> disconnectedSites) {
            
        }

        private void NotifyOnSiteStatusChanged(Sites sites, string? ip4, string? ip6) {
            Log.Debug($"Notifying sites status change. {sites.Statuses?.ToArrayString()}");
            OnSiteStatusChanged?.Invoke(sites, ip4, ip6);
            
            // Subscribers have already been told of the change; without statuses there is nothing
            // to scan for disconnected sites.
            if (sites.Statuses is null) {
                return;
            }

            // Each site whose state is Disconnected is also reported as a control-channel error
            // with its site key. For example, statuses for sites A (Disconnected) and B
            // (Connected) raise one error, for A.
            var disconnectedSites = sites.Statuses.Where(sitesStatus =>
                sitesStatus.Value.SiteState == SiteState.Disconnected);

            foreach (var disconnectedSite in disconnectedSites) {
                OnControlChannelErrorReceived?.Invoke(disconnectedSite.Key);
            }
        }

        private void NotifyOnControlChannelMessageReceived(string siteId, dynamic message) {
            OnControlChannelMessageReceived?.Invoke(siteId, message);
        }

        private void NotifyOnControlChannelErrorReceived(string siteId) {
            OnControlChannelErrorReceived?.Invoke(siteId);
        }

        public void SendControlChannelMessage(Client.Logic.Components.VpnDriver.Contracts.VpnDriverControlChannelMessageContract contract) {
            _proxyVpnDevice.SendToServer(contract);
        }
    }
}
