using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginCredentialsContractLogic : IIncomingContractLogic<LoginCredentialsContract>
    {
        public LoginCredentialsContractLogic(LoginCredentialsContract contract, byte[] cryptoKey)
        {
        }
    }
}
