using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Closes the notice that a shortcut is not supported here.
    /// </summary>
    public class RespondUnsupportedShortcutContractLogic(RespondGenericContract contract) : IncomingContractLogic<RespondGenericContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithUserActionAsync<UnsupportedShortcutAction>(statusProvider, Contract.Id,
                _ => Session(statusProvider).DeactivateActionAsync(Contract.Id!));
    }
}
