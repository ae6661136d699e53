/*
 * Gateway contract in JSON: a list of site names under "sites" and the contract "version".
 */
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types;

public class UnreachableSitesContract : IGatewayContract
{
    [JsonPropertyName("sites")]
    public IEnumerable<string> Sites { get; set; }

    [JsonPropertyName("version")]
    public int Version { get; set; }
}
