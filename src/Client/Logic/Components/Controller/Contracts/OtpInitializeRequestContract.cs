/*
 * JSON request starting OTP setup, with the user's password and the provider id. Here the provider
 * id is a string, unlike the Guid in OtpContract.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class OtpInitializeRequestContract
    {
        [JsonPropertyName("userPassword")]
        public string? UserPassword { get; set; }

        [JsonPropertyName("providerId")]
        public string? ProviderId { get; set; }
    }
}
