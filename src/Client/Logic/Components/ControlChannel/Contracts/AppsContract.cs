/*
 * Holds the apps of a gateway's "apps" field, keyed by name. If the field is missing, Apps is
 * null, which ClientAppSource.Update treats as clearing the apps.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class AppsContract
{
    [JsonPropertyName("apps")]
    public Dictionary<string, AppContract> Apps { get; set; }
}
