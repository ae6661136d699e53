using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ProviderNameObject
    {
        [JsonPropertyName("redirectUrl")]
        public string? RedirectUrl { get; set; }
    }
}
