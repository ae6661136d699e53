/*
 * JSON body carrying one optional public key string under "publicKey".
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class PublicKeyContract
    {
        [JsonPropertyName("publicKey")]
        public string? PublicKey { get; set; }
    }
}
