/*
 * Clears the error message of the login action that WithLoginActionAsync supplies, then sends the
 * current state to the UI.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Extensions;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Clears the error shown on the pending login action.
    /// </summary>
    public class RemoveLoginErrorContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithLoginActionAsync<ILoginAction>(statusProvider, action =>
            {
                // The error is cleared first, so the state sent on the next line no longer
                // includes the message.
                action.RemoveErrorMessage();
                statusProvider.SendCurrentState();
                // Both calls are synchronous, so the lambda returns a task that is already
                // complete.
                return Task.CompletedTask;
            });
    }
}
