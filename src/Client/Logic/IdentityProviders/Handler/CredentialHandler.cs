using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Username and password: the user types the password again, and the renewal signs in with the
    /// credentials the provider holds. Nothing is renewed by the handler itself.
    /// </summary>
    public class CredentialHandler : ProviderHandler
    {
        public CredentialHandler(CredentialProvider provider) : base(provider)
        {
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties, string groupId)
        {
            return new EnterPasswordCredentialsAction(id, message, remedyProperties, groupId);
        }

        public override RenewUserAction CreateRenewAction()
        {
            return new RenewCredentialsAction();
        }
    }
}
