/*
 * Activates a user action that the UI names by id, through the base class's WithUserActionAsync
 * helper; IUserAction as the type argument admits any action type, and the session does the
 * activating.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Activates the pending action with the id, such as an app shortcut.
    /// </summary>
    public class ActivateActionContractLogic(UserActionContract contract)
        : IncomingContractLogic<UserActionContract>(contract)
    {
        /// <summary>
        /// The lambda ignores the action it receives and goes back to the session by Contract.Id;
        /// the ! only silences the nullable warning and adds no runtime check.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithUserActionAsync<IUserAction>(statusProvider, Contract.Id,
                _ => Session(statusProvider).ActivateActionAsync(Contract.Id!));
    }
}
