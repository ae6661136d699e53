/*
 * Builds a Site from an entitlement token's site and token info together with a supplied SPA
 * configuration. Each gateway and connection broker entry is mapped into its client type. Route
 * lists get empty defaults, but gateway and broker lists do not.
 */
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Client.Logic.Provider
{
    public static class SiteParser
    {
        public static Site CreateSite(EntitlementToken entitlementToken, SpaConfigWithMode spaConfigWithMode)
        {
            string name = entitlementToken.SiteInfo.Name;

            // Null route lists are replaced with empty ones, so Site always receives a list.
            List<string> specialRoutes = entitlementToken.SiteInfo.Routes ?? new List<string>();
            List<string> excludedRoutes = entitlementToken.SiteInfo.ExcludedRoutes ?? new List<string>();

            // The allocated addresses come from the token info, not from the site info.
            string overlappingIpv4 = entitlementToken.TokenInfo.AllocatedIpv4;
            string overlappingIpv6 = entitlementToken.TokenInfo.AllocatedIpv6;

            // The VPN protocol enum is passed on as its lowercased name, so a member named Abc
            // becomes "abc".
            List<Gateway> gateways = entitlementToken.SiteInfo.Gateways
                .Select(gatewayInfo => new Gateway(
                    gatewayInfo.Name,
                    gatewayInfo.Host,
                    gatewayInfo.VpnProtocol.ToString().ToLower(),
                    gatewayInfo.Weight)).ToList();

            // ConnectionBrokers, like Gateways, must be non-null, because neither gets an empty
            // default before Select.
            List<ConnectionBroker> connectionBrokers = entitlementToken.SiteInfo.ConnectionBrokers.Select(broker =>
                new ConnectionBroker(broker.Name, broker.Host)).ToList();

            bool entitlementBasedRouting = entitlementToken.SiteInfo.EntitlementBasedRouting;

            return new Site(
                name,
                overlappingIpv4,
                overlappingIpv6,
                gateways,
                connectionBrokers,
                entitlementBasedRouting,
                specialRoutes,
                excludedRoutes,
                spaConfigWithMode
            );
        }
    }
}
