/*
 * Immutable value describing a gateway endpoint by id, address, protocol and integer weight, each
 * under its JSON name; equality compares all four members, with strings compared by ordinal value,
 * and the hash mixes the same four values.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
	public readonly struct Gateway
	{
		public Gateway(string id, string address, string protocol, int weight)
		{
			Id = id;
			Address = address;
			Protocol = protocol;
			Weight = weight;
		}

		[JsonPropertyName("id")]
		public string Id { get; }

		[JsonPropertyName("address")]
		public string Address { get; }

		[JsonPropertyName("protocol")]
		public string Protocol { get; }

		[JsonPropertyName("weight")]
		public int Weight { get; }

		public override string ToString()
		{
			return $"Id: {Id}, Address: {Address}, Protocol: {Protocol}, Weight: {Weight}";
		}

		bool Equals(Gateway other)
		{
			return Weight == other.Weight
				&& string.Equals(Protocol, other.Protocol)
				&& string.Equals(Address, other.Address)
				&& string.Equals(Id, other.Id);
		}

		/// <summary>
		/// Used for boxed comparisons; null or any other type gives false.
		/// </summary>
		public override bool Equals(object? obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			return obj is Gateway other && Equals(other);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Weight, protocol, address and id are folded in by multiplying by 397 and XORing,
				// with null strings as 0 and overflow wrapping; for weight 1 and all strings null
				// this gives 1*397*397*397 = 62,570,773.
				int hashCode = ((Weight * 397 ^ (Protocol != null
								? Protocol.GetHashCode()
								: 0))
							* 397 ^ (Address != null
							? Address.GetHashCode()
							: 0))
						* 397;
				hashCode ^= (Id != null
						? Id.GetHashCode()
						: 0);
				return hashCode;
			}
		}

		/// <summary>
		/// Both operators use the private Equals, so all four members must match.
		/// </summary>
		public static bool operator ==(Gateway left, Gateway right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Gateway left, Gateway right)
		{
			return !left.Equals(right);
		}
	}
}
