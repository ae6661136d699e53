/*
 * Parameter object of the "send-to" call: an id, a site id and an untyped message, matched by JSON
 * key.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.VpnDriver.Contracts;

public class VpnSendToContract
{
    [JsonPropertyName("id")]
    public string id { get; set; }
    [JsonPropertyName("message")]
    public object message { get; set; }
    [JsonPropertyName("site-id")]
    public string siteId { get; set; }
}
