/*
 * OtpContract plus a "state" string, sent with the inherited fields.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class RadiusOtpContract : OtpContract
    {
        [JsonPropertyName("state")]
        public string? State { get; set; }
    }
}
