/*
 * Accepts a profile configuration prompt by submitting its ProfileConfigurationUpdateAction, found
 * by Contract.Id, without changing it.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Accepts the administrator's profile configuration.
    /// </summary>
    public class RespondProfileConfigurationUpdateContractLogic(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        /// <summary>
        /// Nothing is set on the action; the contract supplies only the id, and the generic type
        /// tells the helper which kind of action it handles.
        /// </summary>
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitUserActionAsync<ProfileConfigurationUpdateAction>(statusProvider, Contract.Id);
    }
}
