using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Signs in with the external identity provider, or switches user there; the sign-in link goes
    /// to this live app.
    /// </summary>
    public class LoginSamlContractLogic(LoginSamlContract contract)
        : IncomingContractLogic<LoginSamlContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<ExternalLoginAction>(statusProvider, action =>
            {
                action.SwitchUser = Contract.SwitchUser;
                action.LiveAppInstance = Contract.LiveAppInstance;
            });
    }
}
