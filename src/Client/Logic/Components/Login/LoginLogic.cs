using Shared.Base.Types;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Login.Handler.Factory;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login;

public class LoginLogic : IAsyncDisposable
{
    public LoginLogic(LoginHandlerFactory loginHandlerFactory, ControllerLoginApi controllerLoginApi, LoginData loginData, IActionCenter actionCenter, Func<bool> autoLoginEnabledProvider, bool keepActionData)
    {
    }

    public Task<bool> ProcessAsync(ErrorMessage? logoutErrorMessage, bool removeCredentials, Time currentTime)
    {
        throw new NotImplementedException();
    }

    public ValueTask DisposeAsync()
    {
        throw new NotImplementedException();
    }
}
