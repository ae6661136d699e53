/*
 * Hands the certificate PIN, or the cancellation of its prompt, to the CertificateLoginAction
 * through SubmitLoginActionAsync.
 */
using System.Net;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the PIN of the selected card, or cancels the PIN prompt.
    /// </summary>
    public class LoginCertificatePinContractLogic(LoginCertificateContract contract)
        : IncomingContractLogic<LoginCertificateContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<CertificateLoginAction>(statusProvider, action =>
            {
                // CancelPin is checked first and returns early, so a cancelled prompt never sets a
                // PIN, even when the contract also carries one.
                if (Contract.CancelPin)
                {
                    action.SetCancelPin();
                    return;
                }
                // NetworkCredential turns the plain string into a SecureString through
                // SecurePassword; the user name is empty because only the password part is used.
                action.Pin = new NetworkCredential("", Contract.Pin).SecurePassword;
            });
    }
}
