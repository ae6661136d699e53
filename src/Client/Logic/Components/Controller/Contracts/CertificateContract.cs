/*
 * JSON body carrying one optional certificate string under "certificate".
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class CertificateContract
    {
        [JsonPropertyName("certificate")]
        public string? Certificate { get; set; }
    }
}
