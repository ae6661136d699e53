/*
 * Hands the PIN of the FIDO2 authenticator to the OnboardingLoginAction through
 * SubmitLoginActionAsync.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the PIN of the FIDO2 authenticator during on-boarding.
    /// </summary>
    public class LoginMfaFido2PinContractLogic(LoginMfaCodeContract contract)
        : IncomingContractLogic<LoginMfaCodeContract>(contract)
    {
        /// <summary>
        /// The PIN goes into Otp, as the code does in LoginMfaCodeContractLogic, and both read it
        /// from the Pin field of a LoginMfaCodeContract, so the action receives both in the same
        /// field.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<OnboardingLoginAction>(statusProvider, action => action.Otp = Contract.Pin);
    }
}
