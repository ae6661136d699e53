/*
 * Immutable value pairing a broker id with an address, serialized under the JSON names "id" and
 * "address"; equality and hashing both use the two strings, compared by ordinal value, so brokers
 * with equal id and address are equal.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
	public readonly struct ConnectionBroker
	{
		public ConnectionBroker(string id, string address)
		{
			Id = id;
			Address = address;
		}

		[JsonPropertyName("id")]
		public string Id { get; }

		[JsonPropertyName("address")]
		public string Address { get; }
		public override string ToString()
		{
			return $"Id: {Id}, Address: {Address}";
		}

		bool Equals(ConnectionBroker other)
		{
			return string.Equals(Address, other.Address) && string.Equals(Id, other.Id);
		}

		/// <summary>
		/// Used for boxed comparisons; null or any other type gives false.
		/// </summary>
		public override bool Equals(object? obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			return obj is ConnectionBroker other && Equals(other);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The address hash is multiplied by 397 and XORed with the id hash, null strings
				// count as 0, and unchecked lets overflow wrap.
				int hashCode = (Address != null
						? Address.GetHashCode()
						: 0) * 397;
				hashCode ^= (Id != null
						? Id.GetHashCode()
						: 0);
				return hashCode;
			}
		}

		/// <summary>
		/// Both operators use the private Equals, so they follow the same two-string rule.
		/// </summary>
		public static bool operator ==(ConnectionBroker left, ConnectionBroker right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(ConnectionBroker left, ConnectionBroker right)
		{
			return !left.Equals(right);
		}
	}
}
