/*
 * Describes one firewall rule action as serialized to JSON under lower-case names.
 * SiteStatusProvider creates one per rule action for SiteConfig.RingfenceRules, and the equality
 * and hash members compare contracts field by field.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Provider.Contracts {
    public class RingfenceContract {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("action")]
        public string Action { get; set; }

        [JsonPropertyName("protocol")]
        public string Protocol { get; set; }

        [JsonPropertyName("direction")]
        public string Direction { get; set; }

        [JsonPropertyName("hosts")]
        public List<string> Hosts { get; set; }

        [JsonPropertyName("ports")]
        public List<string> Ports { get; set; }

        /// <summary>
        /// Hosts and Ports are compared item by item, so equal but separate lists make two
        /// contracts equal.
        /// </summary>
        private bool Equals(RingfenceContract other) {
            return string.Equals(Name, other.Name) && string.Equals(Action, other.Action) && string.Equals(Protocol, other.Protocol) && string.Equals(Direction, other.Direction) && Hosts.NullableSequenceEqual(other.Hosts) && Ports.NullableSequenceEqual(other.Ports);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((RingfenceContract) obj);
        }

        public override int GetHashCode() {
            // Fields are combined with multiplier 397 and XOR, with null fields adding 0;
            // unchecked lets the products wrap instead of throwing.
            unchecked {
                int hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Protocol != null ? Protocol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Direction != null ? Direction.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Hosts.GetSequenceHashCode();
                hashCode = (hashCode * 397) ^ Ports.GetSequenceHashCode();
                return hashCode;
            }
        }

        public override string ToString() {
            return $"{nameof(Name)}: {Name}, {nameof(Action)}: {Action}, {nameof(Protocol)}: {Protocol}, {nameof(Direction)}: {Direction}, {nameof(Hosts)}: {Hosts}, {nameof(Ports)}: {Ports}";
        }
    }
}
