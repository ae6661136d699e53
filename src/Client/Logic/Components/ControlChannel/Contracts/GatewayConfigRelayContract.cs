/*
 * JSON body of a gateway configuration relay, carrying the relayed gateways as a "gateways" list
 * of gateway contracts.
 */
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class GatewayConfigRelayContract
{
    [JsonPropertyName("gateways")]
    public List<GatewayContract> Gateways { get; set; }
}
