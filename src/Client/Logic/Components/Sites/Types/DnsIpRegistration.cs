/*
 * Models one DNS registration read from JSON, pairing a domain with an IPv4 and an IPv6 address
 * string. It gives value equality over those three strings, so lists of registrations can be
 * compared by content.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Sites.Types
{
    public class DnsIpRegistration
    {
        [JsonPropertyName("domain")] public string Domain { get; set; }

        [JsonPropertyName("ipv4")] public string Ipv4 { get; set; }

        [JsonPropertyName("ipv6")] public string Ipv6 { get; set; }

        public override string ToString()
        {
            return $"{nameof(Domain)}: {Domain}, {nameof(Ipv4)}: {Ipv4}, {nameof(Ipv6)}: {Ipv6}";
        }

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal. Otherwise all three strings must
        /// match.
        /// </summary>
        public static bool operator ==(DnsIpRegistration a, DnsIpRegistration b)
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

        public static bool operator !=(DnsIpRegistration a, DnsIpRegistration b)
        {
            return !(a == b);
        }

        private bool Equals(DnsIpRegistration other)
        {
            return Domain == other.Domain && Ipv4 == other.Ipv4 && Ipv6 == other.Ipv6;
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

            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            return obj.GetType() == GetType() && Equals((DnsIpRegistration)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares.
            return System.HashCode.Combine(Domain, Ipv4, Ipv6);
        }
    }
}
