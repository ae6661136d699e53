/*
 * JSON warning with a message and an "expires" value, which is kept as the raw string rather than
 * parsed.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class PasswordWarningContract
    {
        [JsonPropertyName("message")]
        public string Message { get; set; }

        [JsonPropertyName("expires")]
        public string Expires { get; set; }
    }
}
