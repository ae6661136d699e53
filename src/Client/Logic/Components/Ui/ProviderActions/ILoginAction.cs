/*
 * Adds sign-in state to an action: a logout error message, whether the login form is wanted, and
 * whether authentication is running. LoginActionExtensions sets auto-login only on actions that
 * also implement IAuthenticationsAction.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public interface ILoginAction : IAction
    {
        ErrorMessage? LogoutErrorMessage { get; set; }
        bool GoToLogin { get; }
        bool Authenticating { get; set; }
        Task ServiceResponseAsync(IConfiguratorManager configurationManager);
        Task SubmitWithLinksAsync(bool goToLogin = false);
    }
}
