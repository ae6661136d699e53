using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class CertificateHandler : ProviderHandler
    {
        public CertificateHandler(CertificateProvider provider, ISecureStorage secureStorage, bool autoAuth) : base(provider)
        {
            throw new NotImplementedException();
        }

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties, string groupId)
        {
            throw new NotImplementedException();
        }

        public override RenewUserAction CreateRenewAction()
        {
            throw new NotImplementedException();
        }
    }
}
