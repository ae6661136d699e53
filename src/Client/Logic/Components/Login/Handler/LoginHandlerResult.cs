/*
 * Carries the state a login handler ends in, with an optional error message to show.
 */
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Login.Handler;

public class LoginHandlerResult
{
    public LoginHandlerResult(LoginState loginState, ErrorMessage? errorMessage = null)
    {
        LoginState = loginState;
        ErrorMessage = errorMessage;
    }

    public LoginState LoginState { get; }

    public ErrorMessage? ErrorMessage { get; }
}
