/*
 * JSON body of a token-revocation notice: the token's id, the reason for the revocation, and the
 * time left as an integer.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class TokenRevocationContract
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("reason")]
    public string Reason { get; set; }

    [JsonPropertyName("timeLeft")]
    public int TimeLeft { get; set; }
}
