/*
 * Asks the CertificateLoginAction to read the certificate list again by setting its Refresh flag
 * in the lambda given to SubmitLoginActionAsync.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Reads the list of certificates again.
    /// </summary>
    public class LoginCertificateRefreshLogic(LoginCertificateContract contract)
        : IncomingContractLogic<LoginCertificateContract>(contract)
    {
        /// <summary>
        /// Only Refresh is set; the action's thumbprint and PIN are left as they are, and no field
        /// of the contract is read.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<CertificateLoginAction>(statusProvider, action => action.Refresh = true);
    }
}
