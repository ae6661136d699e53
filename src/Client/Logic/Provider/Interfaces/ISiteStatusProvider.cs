/*
 * Tracks the site configuration and gateway connections. It raises OnSiteConfigUpdated, can be
 * suspended, can mark all sites disconnected, hands back disconnected gateways through
 * PopDisconnectedSites and answers per-gateway login checks.
 */
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ISiteStatusProvider
    {
        event SiteConfigUpdated OnSiteConfigUpdated;
        bool Suspended { get; set; }
        SiteConfig SiteConfig { get; }
        Sites Sites { get; set; }
        bool ArePrerequisitesFulfilled();
        List<DisconnectedGateway> PopDisconnectedSites();
        void SetAllSitesDisconnected();
        bool IsLoggedInToGateway(string gatewayName);
    }
}
