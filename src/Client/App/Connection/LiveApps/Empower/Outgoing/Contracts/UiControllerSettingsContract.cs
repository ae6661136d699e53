using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
    public class UiControllerSettingsContract
    {
        public static UiControllerSettingsContract FromControllerSettings(ControllerDefinedClientSettings? settings)
        {
            throw new NotImplementedException();
        }
    }
}
