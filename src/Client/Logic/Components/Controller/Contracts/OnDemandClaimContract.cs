using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OnDemandClaimContract
    {
        [JsonPropertyName("command")]
        public string? Command { get; set; }
    }
}
