/*
 * Finds the pending RenewCertificatePinAction by the contract's Id, sets its Pin from the contract
 * and submits it. An Id with no such prompt is refused with the reason.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Renews the sign-in with the card certificate and its PIN.
    /// </summary>
    public class RespondRenewCertificatePinContractLogic(RespondCertificatePinContract contract)
        : IncomingContractLogic<RespondCertificatePinContract>(contract)
    {
        /// <summary>
        /// A missing Pin is passed on as an empty string, so the action never gets null.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<RenewCertificatePinAction>(statusProvider, Contract.Id,
                action => action.Pin = Contract.Pin ?? "");
    }
}
