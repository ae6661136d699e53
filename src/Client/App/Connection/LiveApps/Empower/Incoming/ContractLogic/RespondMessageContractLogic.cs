/*
 * Dismisses the message shown under Contract.Id by submitting its DisplayMessageAction unchanged.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Hides the displayed message.
    /// </summary>
    public class RespondMessageContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        /// <summary>
        /// Only the action type and the id are passed; this handler reads nothing else from the
        /// contract.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<DisplayMessageAction>(statusProvider, Contract.Id);
    }
}
