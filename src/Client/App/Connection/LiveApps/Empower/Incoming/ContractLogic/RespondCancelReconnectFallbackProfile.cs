using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the prompt of a fallback session with cancel: the session stays on the fallback
    /// profile.
    /// </summary>
    public class RespondCancelReconnectFallbackProfile(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            WithUserActionAsync<ReconnectFallbackProfileAction>(statusProvider, Contract.Id,
                action => statusProvider.ActionCenter.RemoveRequestAsync(action));
    }
}
