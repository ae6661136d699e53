/*
 * Answers a reason prompt by putting the reason from the contract on the ReasonAction with the id.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers a reason prompt.
    /// </summary>
    public class RespondReasonContractLogic(RespondReasonContract contract)
        : IncomingContractLogic<RespondReasonContract>(contract)
    {
        /// <summary>
        /// The reason is copied as sent, with no trimming or check in this handler.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<ReasonAction>(statusProvider, Contract.Id, action => action.Reason = Contract.Reason);
    }
}
