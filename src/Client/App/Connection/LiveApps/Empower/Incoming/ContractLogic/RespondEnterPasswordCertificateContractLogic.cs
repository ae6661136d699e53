using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondEnterPasswordCertificateContractLogic : IIncomingContractLogic<RespondGenericContract>
    {
        public RespondEnterPasswordCertificateContractLogic(RespondGenericContract contract)
        {
        }
    }
}
