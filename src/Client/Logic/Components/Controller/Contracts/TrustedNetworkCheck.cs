/*
 * JSON check holding one optional DNS suffix under "dnsSuffix".
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class TrustedNetworkCheck
    {
        [JsonPropertyName("dnsSuffix")]
        public string? DnsSuffix { get; set; }
    }
}
