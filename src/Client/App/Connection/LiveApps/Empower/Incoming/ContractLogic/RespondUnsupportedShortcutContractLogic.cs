/*
 * Submits the pending UnsupportedShortcutAction with the contract's Id unchanged. An Id naming no
 * such prompt is refused.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Closes the notice that a shortcut is not supported here.
    /// </summary>
    public class RespondUnsupportedShortcutContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        /// <summary>
        /// No fill step is used: the submit is the whole answer.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<UnsupportedShortcutAction>(statusProvider, Contract.Id);
    }
}
