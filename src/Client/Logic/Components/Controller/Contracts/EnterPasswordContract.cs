/*
 * JSON request answering a password remedy. Besides the password and provider id, it can carry a
 * SAML response, an ID token or certificate-signed data, and a claim suffix.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class EnterPasswordContract
    {
        [JsonPropertyName("claimSuffix")]
        public string? ClaimSuffix { get; set; }

        [JsonPropertyName("samlResponse")]
        public string? SamlResponse { get; set; }

        [JsonPropertyName("idToken")]
        public string? IdToken { get; set; }

        [JsonPropertyName("signedData")]
        public SignedData? SignedData { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }

        [JsonPropertyName("providerId")]
        public string? ProviderId { get; set; }
    }
}
