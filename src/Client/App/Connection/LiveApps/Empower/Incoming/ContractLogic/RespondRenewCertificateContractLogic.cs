/*
 * Finds the pending RenewCertificateAction by the contract's Id and submits it as it stands. An Id
 * that names no pending prompt, or a prompt of another type, is refused rather than thrown.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Renews the sign-in with the card certificate.
    /// </summary>
    public class RespondRenewCertificateContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        /// <summary>
        /// Nothing is filled in, so the submit itself is the whole answer.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<RenewCertificateAction>(statusProvider, Contract.Id);
    }
}
