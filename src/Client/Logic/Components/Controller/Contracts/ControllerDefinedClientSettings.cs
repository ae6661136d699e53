/*
 * JSON client settings as the controller defines them: three Toggle values read from
 * keepMeSignedIn, samlAutoSignIn and autoStart. ToString prints all three on one line.
 */
using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ControllerDefinedClientSettings
    {
        [JsonPropertyName("keepMeSignedIn")]
        public Toggle KeepMeSignedIn { get; set; }

        [JsonPropertyName("samlAutoSignIn")]
        public Toggle SamlAutoSignIn { get; set; }

        [JsonPropertyName("autoStart")]
        public Toggle AutoStart { get; set; }

        public override string ToString()
        {
            return $"KeepMeSignedIn: {KeepMeSignedIn}, SamlAutoSignIn: {SamlAutoSignIn}, AutoStart: {AutoStart}";
        }
    }
}
