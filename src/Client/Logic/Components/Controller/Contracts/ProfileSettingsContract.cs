/*
 * JSON profile settings with two flags, controlledByAdmin and force, each false when absent.
 * ToString prints both on one line.
 */
using System.Text.Json.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ProfileSettingsContract
    {
        [JsonPropertyName("controlledByAdmin")]
        public bool ControlledByAdmin { get; set; }

        [JsonPropertyName("force")]
        public bool Force { get; set; }

        public override string ToString()
        {
            return $"ControlledByAdmin: {ControlledByAdmin}, Force: {Force}";
        }
    }
}
