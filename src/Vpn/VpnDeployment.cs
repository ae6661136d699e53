namespace Shared.Vpn;

/// <summary>
/// What ProxyVpnDevice deploys. Two deployments are equal when their configuration is, so a
/// redeploy of the same sites is skipped.
/// </summary>
public class VpnDeployment
{
    public List<VpnSite> Sites { get; set; } = new();
    public List<string>? DnsServers { get; set; }
    public List<string>? SearchDomains { get; set; }
    public string? ProxyAutoConfigUrl { get; set; }
    public bool ProxyAutoConfigUrlPersist { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is VpnDeployment other
               && Sites.SequenceEqual(other.Sites)
               && (DnsServers ?? new()).SequenceEqual(other.DnsServers ?? new())
               && (SearchDomains ?? new()).SequenceEqual(other.SearchDomains ?? new())
               && ProxyAutoConfigUrl == other.ProxyAutoConfigUrl
               && ProxyAutoConfigUrlPersist == other.ProxyAutoConfigUrlPersist;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Sites.Count, ProxyAutoConfigUrl, ProxyAutoConfigUrlPersist);
    }
}
