/*
 * Starts the FIDO2 check of an OTP prompt by clearing Otp on the OtpAction with the id.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Starts the FIDO2 check of an OTP prompt.
    /// </summary>
    public class RespondMfaFido2ContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        /// <summary>
        /// The push handler sets the same null, so on the action a FIDO2 start and a push start are
        /// identical; only the id comes from the contract.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<OtpAction>(statusProvider, Contract.Id, action => action.Otp = null);
    }
}
