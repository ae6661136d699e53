using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Deactivates the pending action with the id; an unsupported one is removed with it.
    /// </summary>
    public class DeactivateActionContractLogic(UserActionContract contract)
        : IncomingContractLogic<UserActionContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithUserActionAsync<IUserAction>(statusProvider, Contract.Id,
                _ => Session(statusProvider).DeactivateActionAsync(Contract.Id!));
    }
}
