using System.Text;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Cryptography;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Signs in with username and password, or with the stored password of the profile. The
    /// password is handed over as SecureBytes, which the login handler zeroes once it is used; so
    /// the app's crypto key, which the caller passes along, is not needed for it here.
    /// </summary>
    public class LoginCredentialsContractLogic(LoginCredentialsContract contract, byte[] cryptoKey)
        : IncomingContractLogic<LoginCredentialsContract>(contract)
    {
        public override Task<ResponseContract> ResponseAsync(StatusProvider statusProvider) =>
            SubmitLoginActionAsync<CredentialsLoginAction>(statusProvider, action =>
            {
                action.Username = Contract.Username!;
                action.Password = new SecureBytes(Encoding.UTF8.GetBytes(Contract.Password ?? ""));
                action.RememberMe = Contract.RememberMe;
                action.UseStoredCredentials = Contract.UseStoredCredentials;
            });
    }
}
