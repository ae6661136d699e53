/*
 * Holds an authorization reply as deserialized by System.Text.Json. Defaults apply when a key is
 * missing: an empty ring-fence rule list, tamper proofing on, and no forced update or local DNS
 * blocking. ToString flattens most members into one line, using null-conditional access to reach
 * into the proxy and trusted-network objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class AuthorizationResponseContract
    {
        [JsonPropertyName("sites")]
        public List<SiteInfoContract>? Sites { get; set; }

        [JsonPropertyName("ringfenceRules")]
        public List<RingfenceRuleContract>? RingfenceRules { get; set; } = new List<RingfenceRuleContract>();

        /// <summary>
        /// Defaults to true, so a reply that omits tamperProofing leaves it enabled; only an
        /// explicit false in the JSON turns it off.
        /// </summary>
        [JsonPropertyName("tamperProofing")]
        public bool TamperProofing { get; set; } = true;

        [JsonPropertyName("clientUpdateUrl")]
        public string? ClientUpdateUrl { get; set; }

        [JsonPropertyName("forceClientUpdate")]
        public bool ForceClientUpdate { get; set; } = false;

        [JsonPropertyName("proxyAutoConfig")]
        public ProxyAutoConfig? ProxyAutoConfig { get; set; }

        [JsonPropertyName("trustedNetworkCheck")]
        public TrustedNetworkCheck? TrustedNetworkCheck { get; set; }

        [JsonPropertyName("messageOfTheDay")]
        public string? MessageOfTheDay { get; set; }

        [JsonPropertyName("claimsToken")]
        public string? ClaimsToken { get; set; }

        [JsonPropertyName("clientSettings")]
        public ClientSettingsContract? ClientSettings { get; set; }

        /// <summary>
        /// The wire name is customClientHelpUrl, not helpUrl.
        /// </summary>
        [JsonPropertyName("customClientHelpUrl")]
        public string? HelpUrl { get; set; }

        [JsonPropertyName("profileSettings")]
        public ProfileSettingsContract? ProfileSettings { get; set; }

        [JsonPropertyName("dnsSettings")]
        public List<DnsSettingsContract>? DnsSettings { get; set; }

        [JsonPropertyName("blockLocalDnsRequests")]
        public bool BlockLocalDnsRequests { get; set; } = false;

        /// <summary>
        /// A null ProxyAutoConfig or TrustedNetworkCheck prints as empty text, and a null
        /// DnsSettings is joined as an empty list. ClaimsToken and ClientSettings are not printed,
        /// and ProfileSettings appears through its own ToString.
        /// </summary>
        public override string ToString()
        {
            return $"Sites: {Sites.ToArrayString()}, RingfenceRules: {RingfenceRules.ToArrayString()}, " +
                   $"TamperProofing: {TamperProofing}, ClientUpdateUrl: {ClientUpdateUrl}, " +
                   $"ProxyAutoConfigUrl: {ProxyAutoConfig?.Url}, ProxyAutoConfigPersist: {ProxyAutoConfig?.Persist}, " +
                   $"TrustedNetworkCheck: {TrustedNetworkCheck?.DnsSuffix}, MessageOfTheDay: {MessageOfTheDay}, " +
                   $"DNSSettings: {string.Join(", ", DnsSettings ?? new List<DnsSettingsContract>())} BlockLocalDnsRequests: {BlockLocalDnsRequests}, " +
                   $"HelpUrl: {HelpUrl}, {ProfileSettings}";
        }
    }
}
