using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaFido2PinContractLogic : IIncomingContractLogic<LoginMfaCodeContract>
    {
        public LoginMfaFido2PinContractLogic(LoginMfaCodeContract contract)
        {
        }
    }
}
