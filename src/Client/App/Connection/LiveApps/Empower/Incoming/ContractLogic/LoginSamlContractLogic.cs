using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginSamlContractLogic : IIncomingContractLogic<LoginSamlContract>
    {
        public LoginSamlContractLogic(LoginSamlContract contract)
        {
        }
    }
}
