/*
 * A mutable JSON model of the full client configuration: certificates, the site list, DNS
 * settings, controllers, ringfence rules, verification and proxy flags, and an idle timeout.
 * Equality compares the configuration field by field, with the site list compared through Site's
 * own value equality. Hashing mixes a subset of those fields, so configs that compare equal still
 * hash alike.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Sites.Types
{
    public class SiteConfig
    {
        /// <summary>
        /// Fills certificates with empty strings and the DNS server, search domain and controller
        /// lists with empty lists. Id gets a fixed string that the setter can replace.
        /// PolicyDnsDomains, DnsIpRegistrations and RingfenceRules stay null until assigned.
        /// </summary>
        public SiteConfig(List<Site> vpns)
        {
            ClientCertificateP12 = "";
            CaCert = "";
            Sites = vpns;
            Id = "staticid";
            DnsServers = new List<string>();
            DnsSearchDomains = new List<string>();
            Controllers = new List<string>();
        }

        [JsonPropertyName("clientp12")]
        public string ClientCertificateP12 { get; set; }

        [JsonPropertyName("cacert")]
        public string CaCert { get; set; }

        [JsonPropertyName("sites")]
        public List<Site> Sites { get; set; }

        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("dns-servers")]
        public List<string> DnsServers { get; set; }

        [JsonPropertyName("dns-search-domains")]
        public List<string> DnsSearchDomains { get; set; }

        [JsonPropertyName("policy-dns-domains")]
        public List<string> PolicyDnsDomains { get; set; }

        [JsonPropertyName("dns-ip-registrations")]
        public List<DnsIpRegistration> DnsIpRegistrations { get; set; }

        [JsonPropertyName("controllers")]
        public List<string> Controllers { get; set; }

        [JsonPropertyName("block-local-dns")]
        public bool BlockLocalDnsRequests { get; set; }

        [JsonPropertyName("enforce-windows-network-profile-as-domain")]
        public bool EnforceWindowsNetworkProfileAsDomain { get; set; }

        [JsonPropertyName("ringfence-rules")]
        public List<RingfenceContract> RingfenceRules { get; set; }

        [JsonPropertyName("verify-firewall")]
        public bool VerifyFirewall { get; set; }

        [JsonPropertyName("verify-routes")]
        public bool VerifyRoutes { get; set; }

        [JsonPropertyName("verify-autoconfig-url")]
        public bool VerifyAutoConfigUrl { get; set; }

        /// <summary>
        /// These flags are left out of written JSON when false.
        /// </summary>
        [JsonPropertyName("background")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool Background { get; set; }

        [JsonPropertyName("proxy-autoconfig-url")]
        public string ProxyAutoConfigUrl { get; set; }

        [JsonPropertyName("proxy-autoconfig-persist")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool ProxyAutoConfigUrlPersist { get; set; }

        [JsonPropertyName("override-src-ip")]
        public string OverrideSrcIp { get; set; }

        [JsonPropertyName("idle-timeout")]
        public int NetworkIdleTimeout { get; set; }

        /// <summary>
        /// The client certificate is printed as *, so logging the config does not print it.
        /// </summary>
        public override string ToString()
        {
            return
                $"{nameof(ClientCertificateP12)}: *, {nameof(CaCert)}: {CaCert}, {nameof(Sites)}: {Sites.ToArrayString()}, {nameof(Id)}: {Id}, {nameof(DnsServers)}: {DnsServers.ToArrayString()}, " +
                $"{nameof(DnsSearchDomains)}: {DnsSearchDomains.ToArrayString()}, {nameof(PolicyDnsDomains)}: {PolicyDnsDomains.ToArrayString()}, " +
                $"{nameof(DnsIpRegistrations)}: {DnsIpRegistrations.ToArrayString()}, {nameof(Controllers)}: {Controllers.ToArrayString()}, " +
                $"{nameof(BlockLocalDnsRequests)}: {BlockLocalDnsRequests}, {nameof(RingfenceRules)}: {RingfenceRules.ToArrayString()}, {nameof(VerifyFirewall)}: {VerifyFirewall}, " +
                $"{nameof(VerifyRoutes)}: {VerifyRoutes}, {nameof(VerifyAutoConfigUrl)}: {VerifyAutoConfigUrl}, IdleTimeout: {NetworkIdleTimeout}";
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal; only then are the fields compared.
        /// </summary>
        public static bool operator ==(SiteConfig a, SiteConfig b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(SiteConfig a, SiteConfig b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares the fields the driver is sent. Lists are compared in order, and a null list
        /// equals only a null one. Sites must be non-null, or the call throws.
        /// </summary>
        protected bool Equals(SiteConfig other)
        {
            if (BlockLocalDnsRequests.Equals(other.BlockLocalDnsRequests)
                && RingfenceRules.NullableSequenceEqual(other.RingfenceRules)
                && ClientCertificateP12 == other.ClientCertificateP12 && CaCert == other.CaCert
                && Sites.SequenceEqual(other.Sites) && Id == other.Id && DnsServers.NullableSequenceEqual(other.DnsServers)
                && DnsSearchDomains.NullableSequenceEqual(other.DnsSearchDomains)
                && Controllers.NullableSequenceEqual(other.Controllers)
                && VerifyFirewall.Equals(other.VerifyFirewall)
                && VerifyRoutes.Equals(other.VerifyRoutes)
                && VerifyAutoConfigUrl.Equals(other.VerifyAutoConfigUrl)
                && PolicyDnsDomains.NullableSequenceEqual(other.PolicyDnsDomains)
                && DnsIpRegistrations.NullableSequenceEqual(other.DnsIpRegistrations)
                && EnforceWindowsNetworkProfileAsDomain == other.EnforceWindowsNetworkProfileAsDomain
                && Background == other.Background && ProxyAutoConfigUrl == other.ProxyAutoConfigUrl
                && ProxyAutoConfigUrlPersist == other.ProxyAutoConfigUrlPersist
                && OverrideSrcIp == other.OverrideSrcIp && NetworkIdleTimeout == other.NetworkIdleTimeout)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact runtime type match is required, so a derived config never equals a base
            // one.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SiteConfig)obj);
        }

        public override int GetHashCode()
        {
            // Overflow wraps. Each list contributes the hash of its items, so equal configs hash
            // alike.
            unchecked
            {
                // PolicyDnsDomains, DnsIpRegistrations, EnforceWindowsNetworkProfileAsDomain,
                // OverrideSrcIp and NetworkIdleTimeout count in Equals but not here. Configs
                // differing only in those fields hash alike.
                var hashCode = (ClientCertificateP12 != null ? ClientCertificateP12.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CaCert != null ? CaCert.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Sites.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ (Id != null ? Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DnsServers.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ DnsSearchDomains.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ Controllers.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ BlockLocalDnsRequests.GetHashCode();
                hashCode = (hashCode * 397) ^ RingfenceRules.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ VerifyFirewall.GetHashCode();
                hashCode = (hashCode * 397) ^ VerifyRoutes.GetHashCode();
                hashCode = (hashCode * 397) ^ VerifyAutoConfigUrl.GetHashCode();
                hashCode = (hashCode * 397) ^ Background.GetHashCode();
                hashCode = (hashCode * 397) ^ (ProxyAutoConfigUrl != null ? ProxyAutoConfigUrl.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ProxyAutoConfigUrlPersist.GetHashCode();
                return hashCode;
            }
        }
    }
}
