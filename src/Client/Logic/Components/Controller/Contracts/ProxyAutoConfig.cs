/*
 * JSON proxy auto-config setting: an optional URL and a persist flag, which is false when absent.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ProxyAutoConfig
    {
        [JsonPropertyName("url")]
        public string? Url { get; set; }

        [JsonPropertyName("persist")]
        public bool Persist { get; set; }
    }
}
