using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginCertificateRefreshLogic : IIncomingContractLogic<LoginCertificateContract>
    {
        public LoginCertificateRefreshLogic(LoginCertificateContract contract)
        {
        }
    }
}
