/*
 * Translates the client's site configuration into the VPN deployment model and builds the per-site
 * status in the shape the VPN reports it. Sites and gateways are projected one to one, each site's
 * connection brokers become one address list; routes, DNS settings and proxy auto-config settings
 * pass across as they are. Both methods are static and keep no state.
 */
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Vpn;

namespace Shared.Proxy
{
    public static class SiteConfigToDeploy
    {
        private const int DefaultGatewayPort = 443;

        /// <summary>
        /// Each site keeps its id as name; a gateway's "host[:port]" address is split, with port
        /// 443 when none is given, and the connection brokers' addresses are joined by commas.
        /// </summary>
        public static VpnDeployment ConvertToVpnDeployment(SiteConfig siteConfig)
        {
            // The lists are built at once with ToList, so one malformed gateway address makes the
            // whole conversion throw.
            return new VpnDeployment
            {
                Sites = siteConfig.Sites.Select(site => new VpnSite
                {
                    Name = site.Id,
                    Ip4 = site.AllocatedIpv4,
                    Ip6 = site.AllocatedIpv6,
                    Routes = site.Routes,
                    ExcludedRoutes = site.ExcludedRoutes,
                    Gateways = site.Gateways.Select(gateway =>
                    {
                        // The scheme prefix lets Uri split host and port. The tls scheme has no
                        // known default port, so an address without one leaves IsDefaultPort true
                        // and 443 is used: "gw.example" gives port 443, "gw.example:8443" gives
                        // 8443, and "[fd00::1]:500" gives host fd00::1 without brackets through
                        // DnsSafeHost.
                        var address = new Uri("tls://" + gateway.Address);
                        return new VpnGateway
                        {
                            Id = gateway.Id,
                            Hostname = address.DnsSafeHost,
                            Port = address.IsDefaultPort ? DefaultGatewayPort : address.Port,
                            Protocol = gateway.Protocol,
                            Weight = gateway.Weight
                        };
                    }).ToList(),
                    SpaConfigWithMode = site.SpaConfigWithMode,
                    EntitlementBasedRouting = site.EntitlementBasedRouting,
                    ConnectionBrokers = site.ConnectionBrokers.Count == 0
                        ? null
                        : string.Join(",", site.ConnectionBrokers.Select(broker => broker.Address))
                }).ToList(),
                DnsServers = siteConfig.DnsServers,
                SearchDomains = siteConfig.DnsSearchDomains,
                ProxyAutoConfigUrl = siteConfig.ProxyAutoConfigUrl,
                ProxyAutoConfigUrlPersist = siteConfig.ProxyAutoConfigUrlPersist
            };
        }

        /// <summary>
        /// The status of the one site, in the shape the VPN driver reports it.
        /// </summary>
        public static Dictionary<string, SiteStatus> ConvertToSiteStatus(string site, string gatewayId, string gatewayHost, string gatewayIp, VpnSiteStatus status, VpnErrorCode vpnErrorCode, string? natMode)
        {
            // The single site is the only key. Up and Connected map to "up" and "connected", every
            // other status to "disconnected"; Error stays null for VpnErrorCode.None and otherwise
            // holds the code's name, beside the code itself.
            return new Dictionary<string, SiteStatus>
            {
                [site] = new SiteStatus
                {
                    Status = status switch
                    {
                        VpnSiteStatus.Up => "up",
                        VpnSiteStatus.Connected => "connected",
                        _ => "disconnected"
                    },
                    Error = vpnErrorCode == VpnErrorCode.None ? null : vpnErrorCode.ToString(),
                    VpnErrorCode = vpnErrorCode,
                    GatewayName = gatewayId,
                    Host = gatewayHost,
                    Ip = gatewayIp,
                    NatMode = natMode
                }
            };
        }
    }
}
