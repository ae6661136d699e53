using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the prompt of a fallback session with reconnect: the profile group is tried again
    /// from its first profile.
    /// </summary>
    public class RespondReconnectFallbackProfile(RespondGenericContract contract)
        : IncomingContractLogic<RespondGenericContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider)
        {
            if (!statusProvider.IsSessionFallback())
            {
                return Task.FromResult(ResponseContract.Refused("The session is no fallback session."));
            }
            return WithUserActionAsync<IUserAction>(statusProvider, Contract.Id, async action =>
            {
                await statusProvider.ActionCenter.RemoveRequestAsync(action).ConfigureAwait(false);
                statusProvider.SetupLogic.ResetAllUnavailableAtForCurrentProfileGroup();
                statusProvider.SetupLogic.RefreshSelectedProfile();
            });
        }
    }
}
