/*
 * JSON body of a remedy: its provider id, message, claim suffix, action identifier and display
 * name, with an optional name.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class RemedyContract
{
    [JsonPropertyName("providerId")]
    public string ProviderId { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("claimSuffix")]
    public string ClaimSuffix { get; set; }

    [JsonPropertyName("actionIdentifier")]
    public string ActionIdentifier { get; set; }

    /// <summary>
    /// The only nullable field here, so a body without "name" leaves it null.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
}
