using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    public class ControllerDefinedClientSettings
    {
        public Toggle KeepMeSignedIn { get; set; }
        public Toggle SamlAutoSignIn { get; set; }
        public Toggle AutoStart { get; set; }
    }
}
