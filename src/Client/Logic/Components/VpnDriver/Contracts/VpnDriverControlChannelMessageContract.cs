/*
 * JSON shape of a control-channel message for one site: an id, a "site-id" key and an optional raw
 * JSON body.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.VpnDriver.Contracts;

public class VpnDriverControlChannelMessageContract
{
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("site-id")]
    public string SiteId { get; set; }
    [JsonPropertyName("message")]
    public JsonDocument? Message { get; set; }
}
