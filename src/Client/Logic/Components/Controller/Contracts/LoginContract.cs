using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The authentication request: the identity provider, the device, and what the provider proves
    /// the user by (for credentials the username and password).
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

        [JsonPropertyName("onBoardingCookie")]
        public string? OnBoardingCookie { get; set; }

        [JsonPropertyName("otp")]
        public OnBoardingOtp? Otp { get; set; }
    }
}
