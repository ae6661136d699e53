using System.Text.Json.Serialization;

namespace Shared.Client.Tokens;

/// <summary>
/// The claims token payload fields the client reads (see TokenParser for the format).
/// </summary>
public class ClaimsTokenInfo
{
    [JsonPropertyName("tokenId")]
    public string TokenId { get; init; }

    [JsonPropertyName("distinguishedName")]
    public string DistinguishedName { get; init; }

    [JsonPropertyName("username")]
    public string Username { get; init; }
}
