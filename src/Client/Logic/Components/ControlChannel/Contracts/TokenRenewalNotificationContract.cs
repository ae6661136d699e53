/*
 * JSON body of a token-renewal notice: the token's id and how much time it has left.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.ControlChannel.Contracts;

public class TokenRenewalNotificationContract
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("timeLeft")]
    public int TimeLeft { get; set; }
}
