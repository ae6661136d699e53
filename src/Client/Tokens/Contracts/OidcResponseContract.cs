/*
 * Reads id_token, access_token and refresh_token from a JSON reply; any field that is absent stays
 * null.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Tokens.Contracts;

public class OidcResponseContract
{
    [JsonPropertyName("id_token")]
    public string? IdToken { get; set; }

    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }
}
