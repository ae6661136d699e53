/*
 * JSON request carrying an OTP with its claim suffix and provider id. The Guid serializes as a
 * string, and RadiusOtpContract adds a state.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OtpContract
    {
        [JsonPropertyName("claimSuffix")]
        public string? ClaimSuffix { get; set; }

        [JsonPropertyName("otp")]
        public string? Otp { get; set; }

        [JsonPropertyName("providerId")]
        public Guid ProviderId { get; set; }
    }
}
