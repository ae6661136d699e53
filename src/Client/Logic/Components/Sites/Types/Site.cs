/*
 * An immutable struct describing one VPN site as JSON: id, allocated addresses, gateways,
 * connection brokers, the entitlement routing flag, included and excluded routes, and SPA
 * settings. Equality and hashing cover every field and compare lists element by element. As a
 * result, two Sites built from the same data are equal even when their lists are different
 * instances. SiteConfig's Sites comparison relies on this.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Spa;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Sites.Types
{
    public readonly struct Site
    {
        public Site(string id, string allocatedIpv4, string allocatedIpv6,
            List<Gateway.Types.Gateway> gateways, List<ConnectionBroker> connectionBrokers, bool entitlementBasedRouting,
            List<string> routes, List<string> excludedRoutes, SpaConfigWithMode spaConfigWithMode)
        {
            Id = id;
            AllocatedIpv4 = allocatedIpv4;
            AllocatedIpv6 = allocatedIpv6;
            Gateways = gateways;
            ConnectionBrokers = connectionBrokers;
            EntitlementBasedRouting = entitlementBasedRouting;
            Routes = routes;
            ExcludedRoutes = excludedRoutes;
            SpaConfigWithMode = spaConfigWithMode;
        }

        [JsonPropertyName("id")]
        public string Id { get; }

        /// <summary>
        /// The ip4 and ip6 properties are left out of written JSON when null.
        /// </summary>
        [JsonPropertyName("ip4")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string AllocatedIpv4 { get; }

        [JsonPropertyName("ip6")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string AllocatedIpv6 { get; }

        [JsonPropertyName("gateways")]
        public List<Gateway.Types.Gateway> Gateways { get; }

        [JsonPropertyName("connection-brokers")]
        public List<ConnectionBroker> ConnectionBrokers { get; }

        [JsonPropertyName("entitlement-based-routing")]
        public bool EntitlementBasedRouting { get; }

        [JsonPropertyName("routes")]
        public List<string> Routes { get; }

        [JsonPropertyName("excluded-routes")]
        public List<string> ExcludedRoutes { get; }

        [JsonPropertyName("spa")]
        public SpaConfigWithMode SpaConfigWithMode { get; }

        /// <summary>
        /// SpaConfigWithMode is not part of this text.
        /// </summary>
        public override string ToString()
        {
            return
                $"{nameof(Gateways)}: {Gateways.ToArrayString()}, {nameof(ConnectionBrokers)}: {ConnectionBrokers.ToArrayString()}, " +
                $"{nameof(EntitlementBasedRouting)}: {EntitlementBasedRouting}, " +
                $"{nameof(Routes)}: {Routes.ToArrayString()}, {nameof(ExcludedRoutes)}: {ExcludedRoutes.ToArrayString()}, " +
                $"{nameof(AllocatedIpv4)}: {AllocatedIpv4}, {nameof(AllocatedIpv6)}: {AllocatedIpv6}, {nameof(Id)}: {Id}";
        }

        /// <summary>
        /// Site is a struct, so there is no null case and both operators defer straight to field
        /// comparison.
        /// </summary>
        public static bool operator ==(Site a, Site b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Site a, Site b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The list comparisons are order-sensitive: routes [a, b] and [b, a] make two sites
        /// unequal. The last line calls the static object.Equals, which is true when both SPA
        /// values are null and false when only one is.
        /// </summary>
        private bool Equals(Site other)
        {
            return string.Equals(Id, other.Id)
                   && AllocatedIpv4 == other.AllocatedIpv4
                   && AllocatedIpv6 == other.AllocatedIpv6
                   && ExcludedRoutes.SequenceEqual(other.ExcludedRoutes)
                   && Gateways.SequenceEqual(other.Gateways)
                   && ConnectionBrokers.SequenceEqual(other.ConnectionBrokers)
                   && EntitlementBasedRouting == other.EntitlementBasedRouting
                   && Routes.SequenceEqual(other.Routes)
                   && Equals(SpaConfigWithMode, other.SpaConfigWithMode);
        }

        public override bool Equals(object obj)
        {
            return obj is Site other && Equals(other);
        }

        /// <summary>
        /// Unchecked multiplication by 397 lets overflow wrap instead of throwing. Each list
        /// contributes the hash of its items, so equal sites hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Id != null ? Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AllocatedIpv4 != null ? AllocatedIpv4.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AllocatedIpv6 != null ? AllocatedIpv6.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Gateways.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ ConnectionBrokers.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ EntitlementBasedRouting.GetHashCode();
                hashCode = (hashCode * 397) ^ Routes.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ ExcludedRoutes.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ (SpaConfigWithMode != null ? SpaConfigWithMode.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
