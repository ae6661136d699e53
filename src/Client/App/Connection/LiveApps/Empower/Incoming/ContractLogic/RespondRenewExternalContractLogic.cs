/*
 * Submits the pending prompt named by the contract's Id, but only after confirming that it is a
 * SAML or OIDC token renewal. Any other prompt, or none, is refused with the Id in the message.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Renews the sign-in at the external identity provider (SAML or OIDC).
    /// </summary>
    public class RespondRenewExternalContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        /// <summary>
        /// The type test comes first because SubmitUserActionAsync checks only for RenewUserAction,
        /// which on its own would accept any such action, not just these two kinds.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            statusProvider.GetUserActionFromId(Contract.Id) is RenewSamlTokenAction or RenewOidcTokenAction
                ? SubmitUserActionAsync<RenewUserAction>(statusProvider, Contract.Id)
                : Task.FromResult(ResponseContract.Refused($"No pending external renewal '{Contract.Id}'."));
    }
}
