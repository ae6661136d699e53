using Shared.Client.Spa;

namespace Shared.Vpn;

public class VpnSite
{
    public string Name { get; set; }
    public string Ip4 { get; set; }
    public string Ip6 { get; set; }
    public List<string> Routes { get; set; }
    public List<string> ExcludedRoutes { get; set; }
    public List<VpnGateway> Gateways { get; set; }
    public SpaConfigWithMode SpaConfigWithMode { get; set; }
    public bool EntitlementBasedRouting { get; set; }
    public string? ConnectionBrokers { get; set; }
}
