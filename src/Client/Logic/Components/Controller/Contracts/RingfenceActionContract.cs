/*
 * JSON rule with an action, direction and protocol as strings, plus optional lists of hosts, ports
 * and types. Ports are strings, not numbers, and nothing here validates any value.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class RingfenceActionContract
    {
        [JsonPropertyName("action")]
        public string? Action { get; set; }

        [JsonPropertyName("direction")]
        public string? Direction { get; set; }

        [JsonPropertyName("protocol")]
        public string? Protocol { get; set; }

        [JsonPropertyName("hosts")]
        public List<string>? Hosts { get; set; }

        [JsonPropertyName("ports")]
        public List<string>? Ports { get; set; }

        [JsonPropertyName("types")]
        public List<string>? Types { get; set; }
    }
}
