/*
 * Answers an OTP prompt by setting the code from the contract on the OtpAction with the id.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers an OTP prompt with the code.
    /// </summary>
    public class RespondMfaContractLogic(RespondMfaContract contract)
        : IncomingContractLogic<RespondMfaContract>(contract)
    {
        /// <summary>
        /// Otp carries a code here, a PIN in the FIDO2 PIN handler, and null in the push and FIDO2
        /// start handlers; all four handlers set this same OtpAction field.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<OtpAction>(statusProvider, Contract.Id, action => action.Otp = Contract.Pin);
    }
}
