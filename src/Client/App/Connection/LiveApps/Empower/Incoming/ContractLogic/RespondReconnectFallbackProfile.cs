using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Answers the prompt of a fallback session with reconnect: the profile group is tried again
    /// from its first profile. The prompt stays with the fallback session, for as long as that
    /// session is the one in use.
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
            return WithUserActionAsync<ReconnectFallbackProfileAction>(statusProvider, Contract.Id, _ =>
            {
                statusProvider.SetupLogic.ResetAllUnavailableAtForCurrentProfileGroup();
                statusProvider.SetupLogic.RefreshSelectedProfile();
                return Task.CompletedTask;
            });
        }
    }
}
