using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Debug;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Sites
{
    /// <summary>
    /// One site as the VPN driver reports it. While the site's tunnel is Up, a gateway logic keeps
    /// the control channel to the gateway the driver connected to; in any other state there is
    /// none, and a site the driver reports disconnected is unreachable.
    /// </summary>
    public class SiteLogic : IDisposable
    {
        private readonly IGatewayLogicFactory _gatewayLogicFactory;
        private readonly string _debugName;
        private IGatewayLogic? _gatewayLogic;
        private List<string>? _unreachableSites;

        public SiteLogic(string siteId, IGatewayLogicFactory gatewayLogicFactory)
        {
            _gatewayLogicFactory = gatewayLogicFactory;
            _debugName = $"Site '{siteId}'";
            SiteInfo = new SiteInfo(siteId);
            ClientAppSource = new ClientAppSource(siteId);
        }

        public SiteInfo SiteInfo { get; }
        public ClientAppSource ClientAppSource { get; }
        public bool IsConnected => _gatewayLogic?.IsConnected ?? false;
        public bool Unreachable { get; private set; }
        /// <summary>
        /// Without a gateway logic the site waits for its tunnel or its gateway, so it is always
        /// processed.
        /// </summary>
        public bool NeedsUpdate => _gatewayLogic?.NeedsUpdate ?? true;
        public string? TrafficMode { get; private set; }

        public void Process(SiteStatus siteStatus, Time currentTime)
        {
            Unreachable = siteStatus.SiteState == SiteState.Disconnected;
            TrafficMode = siteStatus.NatMode;
            SiteInfo.GatewayName = siteStatus.GatewayName;

            // A channel belongs to the tunnel it runs in: a tunnel that is not up, or that now
            // goes to another gateway, ends it.
            if (siteStatus.SiteState != SiteState.Up || _gatewayLogic?.GatewayName != siteStatus.GatewayName)
            {
                DisposeGatewayLogic();
            }

            if (siteStatus.SiteState != SiteState.Up)
            {
                return;
            }

            if (_gatewayLogic == null)
            {
                _gatewayLogic = _gatewayLogicFactory.CreateGatewayLogic(SiteInfo.SiteId, siteStatus.GatewayName, _debugName, ClientAppSource);
                if (_gatewayLogic == null)
                {
                    Log.Warn(_debugName.CreateCallerLog($"Gateway '{siteStatus.GatewayName}' is not among the authorized gateways."));
                    return;
                }

                if (_unreachableSites != null)
                {
                    _gatewayLogic.NotifySitesUnreachableUpdated(_unreachableSites);
                }
            }

            _gatewayLogic.Process(currentTime);
        }

        /// <summary>
        /// Kept for the next gateway logic as well, so a channel opened later reports it too.
        /// </summary>
        public void NotifySitesUnreachableUpdated(List<string> unreachableSites)
        {
            _unreachableSites = unreachableSites;
            _gatewayLogic?.NotifySitesUnreachableUpdated(unreachableSites);
        }

        public void Dispose()
        {
            DisposeGatewayLogic();
        }

        private void DisposeGatewayLogic()
        {
            if (_gatewayLogic == null)
            {
                return;
            }

            Log.Debug(_debugName.CreateCallerLog($"Closing the control channel to '{_gatewayLogic.GatewayName}'."));
            _gatewayLogic.Dispose();
            _gatewayLogic = null;
        }
    }
}
