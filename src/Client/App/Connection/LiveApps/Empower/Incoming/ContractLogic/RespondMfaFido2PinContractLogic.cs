/*
 * Gives the FIDO2 PIN for an OTP prompt by setting it as Otp on the OtpAction with the id.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Gives the PIN of the FIDO2 authenticator for an OTP prompt.
    /// </summary>
    public class RespondMfaFido2PinContractLogic(RespondMfaContract contract)
        : IncomingContractLogic<RespondMfaContract>(contract)
    {
        /// <summary>
        /// The lambda is the same as in RespondMfaContractLogic and reads the same contract type,
        /// so a code and a PIN reach the action in the same field.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<OtpAction>(statusProvider, Contract.Id, action => action.Otp = Contract.Pin);
    }
}
