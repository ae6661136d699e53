/*
 * Cancels a running sign-in; ILoginAction as the type argument to WithLoginActionAsync lets the
 * lambda reach the login action through that interface, whatever its concrete type.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Cancels the sign-in that the pending login action runs.
    /// </summary>
    public class CancelLoginContractLogic(EmptyContract contract)
        : IncomingContractLogic<EmptyContract>(contract)
    {
        /// <summary>
        /// Nothing from the empty contract is used; only the CancelAsync task is handed back to the
        /// helper.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithLoginActionAsync<ILoginAction>(statusProvider, action => action.CancelAsync());
    }
}
