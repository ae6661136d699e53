using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The authentication request: the identity provider, the device, and what the provider proves
    /// the user by: for credentials the username and password, for SAML the SAMLResponse, for OIDC the
    /// ID token (or access token), for a certificate data signed with it.
    /// </summary>
    public class LoginContract
    {
        [JsonPropertyName("providerName")]
        public string? ProviderName { get; set; }

        [JsonPropertyName("deviceId")]
        public string? DeviceId { get; set; }

        [JsonPropertyName("username")]
        public string? Username { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }

        [JsonPropertyName("samlResponse")]
        public string? SamlResponse { get; set; }

        [JsonPropertyName("idToken")]
        public string? IdToken { get; set; }

        [JsonPropertyName("accessToken")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("signedData")]
        public SignedData? SignedData { get; set; }

        [JsonPropertyName("onBoardingCookie")]
        public string? OnBoardingCookie { get; set; }

        [JsonPropertyName("otp")]
        public OnBoardingOtp? Otp { get; set; }
    }
}
