namespace Shared.Vpn;

public class VpnDeployment
{
    public List<VpnSite> Sites { get; set; }
    public List<string>? DnsServers { get; set; }
    public List<string>? SearchDomains { get; set; }
    public string? ProxyAutoConfigUrl { get; set; }
    public bool ProxyAutoConfigUrlPersist { get; set; }
}
