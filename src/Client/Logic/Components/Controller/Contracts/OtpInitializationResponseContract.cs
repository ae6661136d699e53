/*
 * JSON reply to an OTP initialization. It holds the OTP type; enrollment material such as the
 * secret, barcode and otpauth URL; the expected input type; a response message; a state string; a
 * challenge; a timeout; and flags for sending the password and for the registration flow.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OtpInitializationResponseContract
    {
        [JsonPropertyName("type")]
        public string? Type { get; set; }

        [JsonPropertyName("secret")]
        public string? Secret { get; set; }

        [JsonPropertyName("barcode")]
        public string? Barcode { get; set; }

        [JsonPropertyName("otpAuthUrl")]
        public string? OtpAuthUrl { get; set; }

        [JsonPropertyName("inputType")]
        public string? InputType { get; set; }

        [JsonPropertyName("responseMessage")]
        public string? ResponseMessage { get; set; }

        [JsonPropertyName("state")]
        public string? State { get; set; }

        /// <summary>
        /// A missing "timeout" reads as 0, and missing booleans read as false.
        /// </summary>
        [JsonPropertyName("timeout")]
        public int Timeout { get; set; }

        [JsonPropertyName("sendPassword")]
        public bool SendPassword { get; set; }

        [JsonPropertyName("challenge")]
        public string? Challenge { get; set; }

        [JsonPropertyName("isRegistrationFlow")]
        public bool IsRegistrationFlow { get; set; }
    }
}
