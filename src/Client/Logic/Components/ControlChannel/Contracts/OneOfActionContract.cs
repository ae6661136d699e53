/*
 * One action of a one-of group in JSON: its type, message, action identifier, claim suffix and
 * provider id. Each field is a string read from the camel-case name in its attribute.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class OneOfActionContract
{
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("actionIdentifier")]
    public string ActionIdentifier { get; set; }

    [JsonPropertyName("claimSuffix")]
    public string ClaimSuffix { get; set; }

    [JsonPropertyName("providerId")]
    public string ProviderId { get; set; }
}
