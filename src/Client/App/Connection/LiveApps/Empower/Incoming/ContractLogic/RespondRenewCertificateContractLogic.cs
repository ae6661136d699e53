using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondRenewCertificateContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondRenewCertificateContractLogic(RespondGenericContract contract)
        {
        }
    }
}
