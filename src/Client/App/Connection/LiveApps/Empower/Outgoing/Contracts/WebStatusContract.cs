namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    public class WebStatusContract
    {
        public string? DistinguishedName { get; set; }
        public bool LoggedIn { get; set; }
        public List<string>? IdpDnsServers { get; set; }
        public List<string>? IdpDnsSearchDomains { get; set; }
        public List<string>? DnsServers { get; set; }
        public List<string>? DnsSearchDomains { get; set; }
        public bool BlockLocalDnsRequests { get; set; }
    }
}
