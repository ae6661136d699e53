using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginCertificateContractLogic : IIncomingContractLogic<LoginCertificateContract>
    {
        public LoginCertificateContractLogic(LoginCertificateContract contract)
        {
        }
    }
}
