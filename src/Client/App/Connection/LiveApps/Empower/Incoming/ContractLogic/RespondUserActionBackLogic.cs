/*
 * Backs out of a pending action by cancelling it. It takes the user action with the contract's Id,
 * or, failing that, the first pending OnboardingLoginAction.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Goes back from an MFA prompt: the OTP prompt with the id, or else the on-boarding login
    /// action.
    /// </summary>
    public class RespondUserActionBackLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        public override async Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            // The IAction cast gives both lookups one type. The on-boarding login action is looked
            // up only when no user action has this Id, and the user action is taken whatever its
            // type.
            var action = (IAction?)statusProvider.GetUserActionFromId(Contract.Id)
                         ?? statusProvider.GetPendingConsumerActions().OfType<OnboardingLoginAction>().FirstOrDefault();
            // Both lookups came back empty.
            if (action == null)
            {
                return ResponseContract.Refused($"No pending action '{Contract.Id}' to go back from.");
            }
            // Cancel, not submit, is the way back. The call counts as taken only after the cancel
            // completes.
            await action.CancelAsync().ConfigureAwait(false);
            return ResponseContract.Taken();
        }
    }
}
