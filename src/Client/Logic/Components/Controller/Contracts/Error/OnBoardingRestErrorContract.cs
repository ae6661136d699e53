/*
 * On-boarding error body read from a precondition-failed reply. When otpRequired is true, the
 * claims update enters the MFA flow; when false, it ends the session.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class OnBoardingRestErrorContract : RestErrorContract
    {
        [JsonPropertyName("otpRequired")]
        public bool OtpRequired { get; set; }

        [JsonPropertyName("otpMessage")]
        public string? OtpMessage { get; set; }

        [JsonPropertyName("username")]
        public string? Username { get; set; }
    }
}
