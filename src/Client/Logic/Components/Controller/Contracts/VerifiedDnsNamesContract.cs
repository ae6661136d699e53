/*
 * JSON list of DNS names with a list of hashes and an expiration, which System.Text.Json parses
 * from an ISO 8601 string.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class VerifiedDnsNamesContract
    {
        [JsonPropertyName("expiration")]
        public DateTime Expiration { get; set; }

        [JsonPropertyName("names")]
        public List<string> Names { get; set; }

        [JsonPropertyName("hashes")]
        public List<string> Hashes { get; set; }
    }
}
