using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Data signed with the user's certificate, sent to prove the certificate for a password
    /// remedy. Signature and certificate are base64.
    /// </summary>
    public class SignedData
    {
        [JsonPropertyName("data")]
        public string? Data { get; set; }

        [JsonPropertyName("signature")]
        public string? Signature { get; set; }

        [JsonPropertyName("certificate")]
        public string? Certificate { get; set; }
    }
}
