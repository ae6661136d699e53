/*
 * Finds the pending RenewCredentialsAction by the contract's Id, sets its password from the
 * contract and submits it. Without such a prompt the call is refused.
 */
using System.Text;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Cryptography;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Renews the sign-in with the password.
    /// </summary>
    public class RespondRenewCredentialsContractLogic(RespondCredentialsContract contract)
        : IncomingContractLogic<RespondCredentialsContract>(contract)
    {
        /// <summary>
        /// The password is UTF-8 encoded into SecureBytes before the submit, so "ab" becomes the
        /// two bytes 0x61 0x62, and a null password is encoded as an empty string.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<RenewCredentialsAction>(statusProvider, Contract.Id,
                action => action.Password = new SecureBytes(Encoding.UTF8.GetBytes(Contract.Password ?? "")));
    }
}
