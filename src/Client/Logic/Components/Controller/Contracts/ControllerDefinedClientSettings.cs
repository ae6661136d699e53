using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// The client settings the controller decides. Without a word from the controller each one is
    /// left to the user.
    /// </summary>
    public class ControllerDefinedClientSettings
    {
        [JsonPropertyName("keepMeSignedIn")]
        [JsonConverter(typeof(JsonStringEnumConverter<Toggle>))]
        public Toggle KeepMeSignedIn { get; set; }

        [JsonPropertyName("samlAutoSignIn")]
        [JsonConverter(typeof(JsonStringEnumConverter<Toggle>))]
        public Toggle SamlAutoSignIn { get; set; }

        [JsonPropertyName("autoStart")]
        [JsonConverter(typeof(JsonStringEnumConverter<Toggle>))]
        public Toggle AutoStart { get; set; }

        public override string ToString()
        {
            return $"KeepMeSignedIn: {KeepMeSignedIn}, SamlAutoSignIn: {SamlAutoSignIn}, AutoStart: {AutoStart}";
        }
    }
}
