using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondEnterPasswordCertificatePinContractLogic : IIncomingContractLogic<RespondCertificatePinContract>
    {
        public RespondEnterPasswordCertificatePinContractLogic(RespondCertificatePinContract contract)
        {
        }
    }
}
