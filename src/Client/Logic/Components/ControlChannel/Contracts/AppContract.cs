using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

/// <summary>
/// One app of a gateway's "app-update", kept with every field the gateway sent.
/// </summary>
public class AppContract
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Fields { get; set; }
}
