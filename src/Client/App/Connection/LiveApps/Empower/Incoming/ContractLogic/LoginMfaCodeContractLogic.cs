/*
 * Puts the one-time code from the contract on the OnboardingLoginAction that
 * SubmitLoginActionAsync works with.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the on-boarding OTP code.
    /// </summary>
    public class LoginMfaCodeContractLogic(LoginMfaCodeContract contract)
        : IncomingContractLogic<LoginMfaCodeContract>(contract)
    {
        /// <summary>
        /// The same assignment as in the FIDO2 PIN handler: Otp holds either a code or a PIN, while
        /// the push and FIDO2 start handlers set it to null.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<OnboardingLoginAction>(statusProvider, action => action.Otp = Contract.Pin);
    }
}
