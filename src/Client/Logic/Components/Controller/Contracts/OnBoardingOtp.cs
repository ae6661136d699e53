/*
 * JSON pair of an OTP value and its "state", sent inside LoginContract as "otp".
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OnBoardingOtp
    {
        [JsonPropertyName("otp")]
        public string? Otp { get; set; }

        [JsonPropertyName("state")]
        public string? State { get; set; }
    }
}
