using System.Text.Json.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// One entry of "dnsSettings": the DNS servers for a domain (no domain: for every name), and
    /// optionally fixed addresses to register for that domain.
    /// </summary>
    public class DnsSettingsContract
    {
        [JsonPropertyName("domain")]
        public string? Domain { get; set; }

        [JsonPropertyName("servers")]
        public List<string>? Servers { get; set; }

        [JsonPropertyName("ipv4")]
        public string? Ipv4 { get; set; }

        [JsonPropertyName("ipv6")]
        public string? Ipv6 { get; set; }

        public override string ToString()
        {
            return $"Domain: {Domain}, Servers: {Servers.ToArrayString()}, Ipv4: {Ipv4}, Ipv6: {Ipv6}";
        }
    }
}
