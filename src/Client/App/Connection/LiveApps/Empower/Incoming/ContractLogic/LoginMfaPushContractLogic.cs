using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaPushContractLogic : IIncomingContractLogic<EmptyContract>
    {
        public LoginMfaPushContractLogic(EmptyContract contract)
        {
        }
    }
}
