using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginCertificatePinContractLogic : IIncomingContractLogic<LoginCertificateContract>
    {
        public LoginCertificatePinContractLogic(LoginCertificateContract contract)
        {
        }
    }
}
