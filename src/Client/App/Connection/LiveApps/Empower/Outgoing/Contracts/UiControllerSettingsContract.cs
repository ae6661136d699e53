using System.Text.Json.Serialization;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    /// <summary>
    /// The controller's policy for the settings the user can change in the UI. Each one is
    /// "ControlledByUser" unless the controller enables, disables or shows it.
    /// </summary>
    public class UiControllerSettingsContract
    {
        [JsonPropertyName("keepMeSignedIn")]
        public string KeepMeSignedIn { get; set; } = nameof(Toggle.ControlledByUser);

        [JsonPropertyName("samlAutoSignIn")]
        public string SamlAutoSignIn { get; set; } = nameof(Toggle.ControlledByUser);

        [JsonPropertyName("autoStart")]
        public string AutoStart { get; set; } = nameof(Toggle.ControlledByUser);

        /// <summary>
        /// No settings from the controller leave every choice to the user.
        /// </summary>
        public static UiControllerSettingsContract FromControllerSettings(ControllerDefinedClientSettings? settings)
        {
            return settings == null
                ? new UiControllerSettingsContract()
                : new UiControllerSettingsContract
                {
                    KeepMeSignedIn = settings.KeepMeSignedIn.ToString(),
                    SamlAutoSignIn = settings.SamlAutoSignIn.ToString(),
                    AutoStart = settings.AutoStart.ToString()
                };
        }
    }
}
