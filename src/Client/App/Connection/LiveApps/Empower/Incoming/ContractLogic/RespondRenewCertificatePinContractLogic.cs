using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondRenewCertificatePinContractLogic : IIncomingContractLogic<RespondCertificatePinContract>
    {
        public RespondRenewCertificatePinContractLogic(RespondCertificatePinContract contract)
        {
        }
    }
}
