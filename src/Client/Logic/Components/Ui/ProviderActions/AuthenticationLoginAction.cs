/*
 * Adds the remember-me, stored-credential and auto-login flags that the credential, certificate
 * and external login actions inherit.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class AuthenticationLoginAction : LoginAction, IAuthenticationsAction
    {
        public bool RememberMe { get; set; }

        public bool UseStoredCredentials { get; set; }

        public bool AutoLoginOngoing { get; set; }
    }
}
