using Shared.Base.Types;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Components.Sites
{
    public class SiteLogic : IDisposable
    {
        public SiteLogic(string siteId, IGatewayLogicFactory gatewayLogicFactory)
        {
        }

        public SiteInfo SiteInfo { get; }
        public ClientAppSource ClientAppSource { get; }
        public bool IsConnected { get; }
        public bool Unreachable { get; }
        public bool NeedsUpdate { get; }
        public string? TrafficMode { get; }

        public void Process(SiteStatus siteStatus, Time currentTime)
        {
            throw new NotImplementedException();
        }

        public void NotifySitesUnreachableUpdated(List<string> unreachableSites)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
