using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaCodeContractLogic : IIncomingContractLogic<LoginMfaCodeContract>
    {
        public LoginMfaCodeContractLogic(LoginMfaCodeContract contract)
        {
        }
    }
}
