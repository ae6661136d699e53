using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Tokens.Contracts;

/// <summary>
/// The tokens as they travel: base64 JSON in the controller's Authorization header, and the
/// parameter object of the gateway "login" and "update-tokens" requests. Each holds a raw token
/// string (see TokenParser).
/// </summary>
public class AuthTokenContract : IGatewayContract
{
    [JsonPropertyName("claimsToken")]
    public string? ClaimsToken { get; set; }

    [JsonPropertyName("untrustedClaimsToken")]
    public string? UntrustedClaimsToken { get; set; }

    [JsonPropertyName("entitlementToken")]
    public string? EntitlementToken { get; set; }

    [JsonPropertyName("version")]
    public int Version { get; set; }
}
