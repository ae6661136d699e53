using System.Net;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.IdentityProviders.Interfaces;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Proves the user again with the certificate chosen at sign-in. The PIN is asked for only when
    /// its key needs one and none is cached; then nothing needs the user, so a renewal goes ahead
    /// by itself when automatic sign-in is on. The certificates live in files, not in secure
    /// storage.
    /// </summary>
    public class CertificateHandler : ProviderHandler, IAutoAuth
    {
        private readonly CertificateProvider _provider;
        private readonly bool _autoAuth;

        public CertificateHandler(CertificateProvider provider, ISecureStorage secureStorage, bool autoAuth) : base(provider)
        {
            _provider = provider;
            _autoAuth = autoAuth;
        }

        private bool NeedsPinInput => _provider.SecureCertificate.NeedsPin && !_provider.SecureCertificate.HasPin;

        public bool AutoAuth => _autoAuth && !NeedsPinInput;

        public override IUserAction CreateEnterPasswordAction(string id, string message, RemedyProperties remedyProperties, string groupId)
        {
            if (NeedsPinInput)
            {
                return new EnterPasswordCertificatePinAction(id, message, remedyProperties,
                    pin =>
                    {
                        _provider.SecureCertificate.Unlock(new NetworkCredential("", pin).SecurePassword);
                        return _provider.Sign(remedyProperties.ClaimSuffix ?? "");
                    }, groupId);
            }
            return new EnterPasswordCertificateAction(id, message, remedyProperties,
                () => _provider.Sign(remedyProperties.ClaimSuffix ?? ""), groupId);
        }

        public override RenewUserAction CreateRenewAction()
        {
            return NeedsPinInput ? new RenewCertificatePinAction() : new RenewCertificateAction();
        }
    }
}
