/*
 * Starts the on-boarding push check on the OnboardingLoginAction.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Starts the on-boarding push check.
    /// </summary>
    public class LoginMfaPushContractLogic(EmptyContract contract)
        : IncomingContractLogic<EmptyContract>(contract)
    {
        /// <summary>
        /// Setting Otp to null drops any code set earlier; the FIDO2 start handler has the same
        /// lambda, so the action sees no difference between the two requests.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<OnboardingLoginAction>(statusProvider, action => action.Otp = null);
    }
}
