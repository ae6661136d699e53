/*
 * Submits a certificate sign-in: SubmitLoginActionAsync gets CertificateLoginAction as its type,
 * and the lambda stores the thumbprint the UI picked on that action.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Signs in with the certificate of the thumbprint.
    /// </summary>
    public class LoginCertificateContractLogic(LoginCertificateContract contract)
        : IncomingContractLogic<LoginCertificateContract>(contract)
    {
        /// <summary>
        /// The lambda only configures the action; the ! on Thumbprint silences the nullable warning
        /// and does not check for null at runtime.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<CertificateLoginAction>(statusProvider,
                action => action.SetCertificateThumbprint(Contract.Thumbprint!));
    }
}
