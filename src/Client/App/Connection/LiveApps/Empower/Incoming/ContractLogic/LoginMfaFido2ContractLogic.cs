using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaFido2ContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public LoginMfaFido2ContractLogic(EmptyContract contract)
        {
        }
    }
}
