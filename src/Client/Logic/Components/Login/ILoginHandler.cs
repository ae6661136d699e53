using Shared.Client.Logic.Components.Login.Handler;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login;

/// <summary>
/// One login step of LoginLogic: it signs in by itself where it can, or asks the user through
/// its login action, and reports the next login state.
/// </summary>
public interface ILoginHandler : IAsyncDisposable
{
    Task<(bool success, LoginHandlerResult? loginResult)> AutoLoginAsync(bool allowAutoLogin);
    Task<LoginHandlerResult> StartAsync();
    Task<LoginHandlerResult> StartAsync(ErrorMessage errorMessage, ErrorMessage? logoutErrorMessage = null);
    Task<LoginHandlerResult> ProcessAsync();
}
