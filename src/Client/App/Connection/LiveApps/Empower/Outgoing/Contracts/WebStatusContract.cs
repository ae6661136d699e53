/*
 * Web sign-in and DNS status, written under the JSON names below. The four DNS lists are nullable
 * and start out null, unlike the two flags, which default to false. The lists prefixed "idp" are
 * held apart from the plain DNS server and search domain lists.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    public class WebStatusContract
    {
        [JsonPropertyName("distinguishedName")]
        public string? DistinguishedName { get; set; }

        [JsonPropertyName("loggedIn")]
        public bool LoggedIn { get; set; }

        [JsonPropertyName("idpDnsServers")]
        public List<string>? IdpDnsServers { get; set; }

        [JsonPropertyName("idpDnsSearchDomains")]
        public List<string>? IdpDnsSearchDomains { get; set; }

        [JsonPropertyName("dnsServers")]
        public List<string>? DnsServers { get; set; }

        [JsonPropertyName("dnsSearchDomains")]
        public List<string>? DnsSearchDomains { get; set; }

        [JsonPropertyName("blockLocalDnsRequests")]
        public bool BlockLocalDnsRequests { get; set; }
    }
}
