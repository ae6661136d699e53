/*
 * Answers a password prompt, named by Contract.Id, by setting the password from the contract on
 * its EnterPasswordCredentialsAction.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers a password prompt.
    /// </summary>
    public class RespondEnterPasswordContractLogic(RespondCredentialsContract contract)
        : IncomingContractLogic<RespondCredentialsContract>(contract)
    {
        /// <summary>
        /// The password is assigned as the contract holds it, while LoginCredentialsContractLogic
        /// wraps its password in SecureBytes; the ! does not check for null at runtime.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<EnterPasswordCredentialsAction>(statusProvider, Contract.Id,
                action => action.Password = Contract.Password!);
    }
}
