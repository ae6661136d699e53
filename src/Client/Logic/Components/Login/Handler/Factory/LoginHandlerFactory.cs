using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.FIDO2;

namespace Shared.Client.Logic.Components.Login.Handler.Factory;

public class LoginHandlerFactory
{
    public LoginHandlerFactory(ProviderHandlerFactory providerHandlerFactory, IActionCenter actionCenter, AppSettings appSettings, ISettingsManager settingsManager, ISecureStorage secureStorage, ControllerLoginApi controllerLoginApi, Fido2Handler fido2Handler)
    {
    }
}
